/*
 * Holds a list of remark view models of one type alongside a filtered list and a flag saying
 * whether filtering is active; callers assign all three, as nothing here fills the filtered list.
 */
using System.Collections.Generic;
using PRIRADEX.bellatia.MobileClient.Models;

namespace PRIRADEX.bellatia.MobileClient.RemarksList
{
    public class RemarksListViewModel<T> : NotifyProperty where T : RemarkBaseViewModel
    {
        /// <summary>
        /// Both lists start empty rather than null; the setters compare with Equals, which for
        /// List&lt;T&gt; instances compares references.
        /// </summary>
        private IList<T> _remarksList = new List<T>();
        public IList<T> RemarksList
        {
            get => _remarksList;
            set => NotifyIf(!Equals(_remarksList, value), () => _remarksList = value);
        }

        private bool _isFiltered;
        public bool IsFiltered
        {
            get => _isFiltered;
            set => NotifyIf(_isFiltered != value, () => _isFiltered = value);
        }

        private IList<T> _filteredRemarksList = new List<T>();
        public IList<T> FilteredRemarksList
        {
            get => _filteredRemarksList;
            set => NotifyIf(!Equals(_filteredRemarksList, value), () => _filteredRemarksList = value);
        }

        public RemarksListViewModel()
        { }
    }
}

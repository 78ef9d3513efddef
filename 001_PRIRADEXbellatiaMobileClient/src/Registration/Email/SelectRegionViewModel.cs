/*
 * Holds a region list for selection, given at construction and replaceable later through the
 * Regions property.
 */
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Registration.Models;
using System.Collections.Generic;

namespace PRIRADEX.bellatia.MobileClient.Registration.Email
{
    public class SelectRegionViewModel : NotifyPropertyAndLoading
    {

        private IEnumerable<Region> _regions;
        public IEnumerable<Region> Regions
        {
            get => _regions;
            // The assignment is handed to NotifyIf, with a condition that is true only when static
            // Equals finds the new list differs from the current one.
            set { NotifyIf(!Equals(_regions, value), () => _regions = value); }
        }
        public SelectRegionViewModel(IEnumerable<Region> regions):base()
        {
            // Sets the field directly, so the NotifyIf path in the setter is not used here.
            _regions = regions;
        }
    }
}

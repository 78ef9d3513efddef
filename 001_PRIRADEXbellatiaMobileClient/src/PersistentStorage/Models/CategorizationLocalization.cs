/*
 * Abstract base for localized caption and description text attached to a categorization, layered
 * on Localization, which receives the id and the culture.
 */
using PRIRADEX.bellatia.MobileClient.Models;
using System;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public abstract class CategorizationLocalization : Localization
    {
        #region Instance Variables
        private string _sourceId;
        private string _caption;
        private string _description;
        #endregion

        #region Properties
        /// <summary>
        /// Like the other properties, the setter passes an inequality test and the assignment to
        /// NotifyIf.
        /// </summary>
        public string SourceId
        {
            get => _sourceId;
            set => NotifyIf(_sourceId != value, () => _sourceId = value);
        }

        public string Caption
        {
            get => _caption;
            set => NotifyIf(_caption != value, () => _caption = value);
        }

        public string Description
        {
            get => _description;
            set => NotifyIf(_description != value, () => _description = value);
        }
        #endregion

        #region Constructor and Destructor
        /// <summary>
        /// Hands id and culture to the base constructor and sets the remaining fields directly, so
        /// construction raises no change notification.
        /// </summary>
        protected CategorizationLocalization(Guid id, string sourceId, string culture, string caption, string description) : base(id, culture)
        {
            _sourceId = sourceId;
            _caption = caption;
            _description = description;
        }
        #endregion
    }
}

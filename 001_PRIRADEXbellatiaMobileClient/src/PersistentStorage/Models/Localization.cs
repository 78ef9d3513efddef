/*
 * Abstract base for localized records, keeping an identifier and a culture string that derived
 * types copy into their database models; both setters route through NotifyIf like the subclasses'
 * own properties.
 */
using PRIRADEX.bellatia.MobileClient.Models;
using System;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public abstract class Localization : NotifyProperty
    {
        private Guid _id;
        public Guid Id
        {
            get => _id;
            set => NotifyIf(_id != value, () => _id = value);
        }

        private string _culture;
        public string Culture
        {
            get => _culture;
            set => NotifyIf(_culture != value, () => _culture = value);
        }

        protected Localization(Guid id, string culture)
        {
            _id = id;
            _culture = culture;
        }
    }
}

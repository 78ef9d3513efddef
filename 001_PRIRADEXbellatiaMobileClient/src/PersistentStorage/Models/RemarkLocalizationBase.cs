/*
 * Abstract base that adds a reason and a message to a Localization. Both setters compare by value
 * before notifying, and the protected constructor sets the fields without notifying.
 */
using System;
using Xamarin.Forms.Internals;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    [Preserve(AllMembers = true)]
    public abstract class RemarkLocalizationBase : Localization
    {
        private string _reason;
        private string _message;

        public string Reason
        {
            get => _reason;
            set => NotifyIf(_reason != value, () => _reason = value);
        }

        public string Message
        {
            get => _message;
            set => NotifyIf(_message != value, () => _message = value);
        }

        protected RemarkLocalizationBase(Guid id, string culture, string reason, string message) : base(id, culture)
        {
            _reason = reason;
            _message = message;
        }
    }
}

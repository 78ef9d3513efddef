/*
 * Holds an error detail message and an icon image as bindable properties that raise change
 * notifications through the NotifyProperty base.
 */
using Xamarin.Forms;

using PRIRADEX.bellatia.MobileClient.Models;

namespace PRIRADEX.bellatia.MobileClient.Error
{
    public class ViewModel : NotifyProperty
    {
        private string _errorDetailMessage;
        private ImageSource _iconSource;

        public string ErrorDetailMessage
        {
            get { return _errorDetailMessage; }
            // NotifyIf receives the inequality result, the assignment and the property name; for
            // strings, != compares text rather than references.
            set { NotifyIf(_errorDetailMessage != value, () => _errorDetailMessage = value, nameof(ErrorDetailMessage)); }
        }

        public ImageSource IconSource
        {
            get { return _iconSource; }
            set { NotifyIf(_iconSource != value, () => _iconSource = value, nameof(IconSource)); }
        }
    }
}

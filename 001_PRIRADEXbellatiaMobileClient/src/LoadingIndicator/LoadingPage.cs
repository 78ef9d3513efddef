using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.LoadingIndicator
{
    /// <summary>
    /// Modal page shown while a long operation runs (e.g. registrations from managed configuration);
    /// the caller pops it again with PopModalAsync.
    /// </summary>
    public class LoadingPage : ContentPage
    {
        public string LoadingText
        {
            get => _loadingIndicator.LoadingText;
            set => _loadingIndicator.LoadingText = value;
        }

        private readonly LoadingIndicator _loadingIndicator = new LoadingIndicator { IsLoading = true };

        public LoadingPage()
        {
            SetDynamicResource(BackgroundColorProperty, "BackgroundColor");
            Content = _loadingIndicator;
        }
    }
}

using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Models
{
    /// <summary>
    /// Specifies loading state and notifies property changes.
    /// </summary>
    public class NotifyPropertyAndLoading : NotifyProperty
    {
        #region Fields

        private bool _isLoading;
        private string _loadingText;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value whether the model is loading.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            // Only a real change stores the value and raises the notice.
            set => NotifyIf(_isLoading != value, () => _isLoading = value);
        }

        /// <summary>
        /// Gets or sets the loading text if loading is active.
        /// </summary>
        public string LoadingText
        {
            get => _loadingText;
            // String comparison is by value, so setting equal text raises nothing.
            set => NotifyIf(_loadingText != value, () => _loadingText = value);
        }

        #endregion
    }
}

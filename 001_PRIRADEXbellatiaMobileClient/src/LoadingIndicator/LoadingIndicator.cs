/*
 * A loading overlay that is visible only while IsLoading is true and otherwise takes no part in
 * layout. The content is a centred activity indicator that runs only while loading, with
 * LoadingText below it. The background and label colours come from dynamic theme resources, so
 * they follow theme changes.
 */
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.LoadingIndicator
{
    /// <summary>
    /// Overlay placed last in the same grid cell as the content: while IsLoading is true it covers
    /// the content with the theme's OpacityBackgroundColor, a spinning indicator and LoadingText.
    /// </summary>
    public class LoadingIndicator : ContentView
    {
        public static readonly BindableProperty IsLoadingProperty = BindableProperty.Create(nameof(IsLoading), typeof(bool), typeof(LoadingIndicator), false);
        public static readonly BindableProperty LoadingTextProperty = BindableProperty.Create(nameof(LoadingText), typeof(string), typeof(LoadingIndicator), string.Empty);

        public bool IsLoading
        {
            get => (bool)GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }

        public string LoadingText
        {
            get => (string)GetValue(LoadingTextProperty);
            set => SetValue(LoadingTextProperty, value);
        }

        public LoadingIndicator()
        {
            var activityIndicator = new ActivityIndicator();
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(IsLoading), source: this));
            var label = new Label { HorizontalTextAlignment = TextAlignment.Center };
            label.SetBinding(Label.TextProperty, new Binding(nameof(LoadingText), source: this));
            label.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");

            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Children = { activityIndicator, label }
            };
            // The semi-opaque theme background dims whatever lies beneath the overlay.
            SetDynamicResource(BackgroundColorProperty, "OpacityBackgroundColor");
            // The overlay binds its own visibility to its own IsLoading property, so setting
            // IsLoading is enough to show or hide it.
            SetBinding(IsVisibleProperty, new Binding(nameof(IsLoading), source: this));
        }
    }
}

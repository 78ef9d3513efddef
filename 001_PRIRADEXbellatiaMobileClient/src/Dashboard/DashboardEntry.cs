/*
 * A dashboard tile that builds its own layout of a page name, a sub text and a busy indicator.
 * Every binding uses the tile itself as its source, so the children follow the tile's properties
 * whatever BindingContext the page gives the tile. The sub text label and the activity indicator
 * are bound in opposite ways to IsLoading, so exactly one of them is visible at a time. When
 * SubTextAsIcon is true, a data trigger switches the sub text to the Material icon font, so the
 * SubText value is drawn as a glyph rather than as plain text. A tap gesture on the whole frame
 * runs whatever command is bound to TapCommand.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Dashboard
{
    /// <summary>
    /// A tile of the dashboard: the page's name above a sub text (a count, or an icon glyph when
    /// SubTextAsIcon), a busy indicator instead of the sub text while IsLoading; a tap runs
    /// TapCommand.
    /// </summary>
    public class DashboardEntry : Frame
    {
        public static readonly BindableProperty IsLoadingProperty = BindableProperty.Create(nameof(IsLoading), typeof(bool), typeof(DashboardEntry), false);
        public static readonly BindableProperty PageNameProperty = BindableProperty.Create(nameof(PageName), typeof(string), typeof(DashboardEntry), string.Empty);
        /// <summary>
        /// Typed object so a page can bind a number or a glyph string; the label's Text binding
        /// turns the value into a string.
        /// </summary>
        public static readonly BindableProperty SubTextProperty = BindableProperty.Create(nameof(SubText), typeof(object), typeof(DashboardEntry), null);
        public static readonly BindableProperty SubTextAsIconProperty = BindableProperty.Create(nameof(SubTextAsIcon), typeof(bool), typeof(DashboardEntry), false);
        public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(DashboardEntry), null);
        /// <summary>
        /// Color.Default leaves both labels in the platform's default text colour until the page
        /// sets one.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(DashboardEntry), Color.Default);

        public bool IsLoading { get => (bool)GetValue(IsLoadingProperty); set => SetValue(IsLoadingProperty, value); }
        public string PageName { get => (string)GetValue(PageNameProperty); set => SetValue(PageNameProperty, value); }
        public object SubText { get => GetValue(SubTextProperty); set => SetValue(SubTextProperty, value); }
        public bool SubTextAsIcon { get => (bool)GetValue(SubTextAsIconProperty); set => SetValue(SubTextAsIconProperty, value); }
        public ICommand TapCommand { get => (ICommand)GetValue(TapCommandProperty); set => SetValue(TapCommandProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

        public DashboardEntry()
        {
            var pageName = new Label { HorizontalTextAlignment = TextAlignment.Center };
            pageName.SetBinding(Label.TextProperty, new Binding(nameof(PageName), source: this));
            pageName.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));

            var subText = new Label { HorizontalTextAlignment = TextAlignment.Center };
            subText.SetBinding(Label.TextProperty, new Binding(nameof(SubText), source: this));
            subText.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
            // The negated IsLoading hides the sub text while loading, so the activity indicator
            // takes its place.
            subText.SetBinding(IsVisibleProperty, new Binding(nameof(IsLoading), converter: new Converter.NegateBoolConverter(), source: this));
            // While SubTextAsIcon is true the trigger applies the icon font; when it turns false
            // the trigger removes its setter and the label goes back to its normal font.
            var iconTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding(nameof(SubTextAsIcon), source: this), Value = true };
            iconTrigger.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = Factories.ImageSourceFactory.MaterialFontFamily });
            subText.Triggers.Add(iconTrigger);

            var activityIndicator = new ActivityIndicator();
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(IsLoading), source: this));
            // Bound to IsLoading both for running and for visibility, so the spinner takes no room
            // when it is not loading.
            activityIndicator.SetBinding(IsVisibleProperty, new Binding(nameof(IsLoading), source: this));

            Content = new StackLayout { Children = { pageName, subText, activityIndicator } };
            var tapGestureRecognizer = new TapGestureRecognizer();
            // The recognizer sits on the frame, so a tap anywhere on the tile runs the command.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(TapCommand), source: this));
            GestureRecognizers.Add(tapGestureRecognizer);
        }
    }
}

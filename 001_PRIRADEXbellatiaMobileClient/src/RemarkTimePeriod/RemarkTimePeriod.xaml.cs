/*
 * A StackLayout whose layout comes from compiled XAML and which exposes four bindable properties:
 * two bool flags that default to true and two strings that default to empty. All four are
 * registered two-way, so changes made to them flow back to a bound source.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.RemarkTimePeriod
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemarkTimePeriod : StackLayout
    {
        #region properties

        /// <summary>
        /// Registered with a default of true, so an instance that was never set or bound reports
        /// true.
        /// </summary>
        public static readonly BindableProperty ShowStartTimeProperty = BindableProperty.Create(nameof(ShowStartTime), typeof(bool), typeof(RemarkTimePeriod), true, BindingMode.TwoWay);
        public bool ShowStartTime
        {
            get => (bool)GetValue(ShowStartTimeProperty);
            set => SetValue(ShowStartTimeProperty, value);
        }

        /// <summary>
        /// Defaults to string.Empty rather than null until it is set or bound.
        /// </summary>
        public static readonly BindableProperty StartTimeTextProperty = BindableProperty.Create(nameof(StartTimeText), typeof(string), typeof(RemarkTimePeriod), string.Empty, BindingMode.TwoWay);
        public string StartTimeText
        {
            get => (string)GetValue(StartTimeTextProperty);
            set => SetValue(StartTimeTextProperty, value);
        }

        public static readonly BindableProperty ShowEndTimeProperty = BindableProperty.Create(nameof(ShowEndTime), typeof(bool), typeof(RemarkTimePeriod), true, BindingMode.TwoWay);
        public bool ShowEndTime
        {
            get => (bool)GetValue(ShowEndTimeProperty);
            set => SetValue(ShowEndTimeProperty, value);
        }

        public static readonly BindableProperty EndTimeTextProperty = BindableProperty.Create(nameof(EndTimeText), typeof(string), typeof(RemarkTimePeriod), string.Empty, BindingMode.TwoWay);
        public string EndTimeText
        {
            get => (string)GetValue(EndTimeTextProperty);
            set => SetValue(EndTimeTextProperty, value);
        }

        #endregion


        public RemarkTimePeriod()
        {
            // Loads the compiled XAML for this partial class, so it must run before any elements
            // defined there are used.
            InitializeComponent();
        }
    }
}

/*
 * A reusable view exposing three bindable boolean flags, each defaulting to false, for XAML or
 * data bindings to set; its constructor loads the paired markup.
 */
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.RemarkIcon
{
    public partial class RemarkIcon : ContentView
    {
        /// <summary>
        /// Named arguments allow the out-of-order parameters; registration happens once per type,
        /// while each instance keeps its own value.
        /// </summary>
        public static readonly BindableProperty HasUnreadFragmentProperty = BindableProperty.Create(
            propertyName: nameof(HasUnreadFragment),
            defaultValue: default(bool),
            returnType: typeof(bool),
            declaringType: typeof(RemarkIcon));

        /// <summary>
        /// Bindings call SetValue directly, so logic added to this wrapper would be skipped.
        /// </summary>
        public bool HasUnreadFragment
        {
            get => (bool)GetValue(HasUnreadFragmentProperty);
            set => SetValue(HasUnreadFragmentProperty, value);
        }


        /// <summary>
        /// Positional form of the same registration: name, type, owner, default.
        /// </summary>
        public static readonly BindableProperty IsStatusUpdateProperty = BindableProperty.Create(
            nameof(IsStatusUpdate),
            typeof(bool),
            typeof(RemarkIcon),
            default(bool)
            );

        public bool IsStatusUpdate
        {
            get => (bool)GetValue(IsStatusUpdateProperty);
            set => SetValue(IsStatusUpdateProperty, value);
        }

        public static readonly BindableProperty IsResolveMessageProperty = BindableProperty.Create(
            nameof(IsResolveMessage),
            typeof(bool),
            typeof(RemarkIcon),
            default(bool)
            );

        public bool IsResolveMessage
        {
            get => (bool)GetValue(IsResolveMessageProperty);
            set => SetValue(IsResolveMessageProperty, value);
        }

        /// <summary>
        /// InitializeComponent builds the child elements from the XAML.
        /// </summary>
        public RemarkIcon()
        {
            InitializeComponent();
        }
    }
}

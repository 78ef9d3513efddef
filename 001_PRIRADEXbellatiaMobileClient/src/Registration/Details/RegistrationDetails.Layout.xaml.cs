/*
 * Builds the registration details page in code as a two-column grid of translated captions and
 * ViewModel-bound values, with warning rows and an unregister button, laid over by a loading
 * indicator inside a scroll view. Data triggers on ViewModel.RegistrationMethod swap caption text
 * or hide the description rows. Static helpers place views, build triggers and icons, and read
 * application resources.
 */
namespace PRIRADEX.bellatia.MobileClient.Registration.Details {
    using PRIRADEX.bellatia.MobileClient.Extensions.Markup;
    using PRIRADEX.bellatia.MobileClient.Registration.Enums;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [QueryProperty(nameof(RegistrationIdString), "registrationId")]
    public partial class RegistrationDetails : ContentPage {
        private const string WarningIcon = "\uF02A";

        private void InitializeComponent() {
            SetBinding(Page.TitleProperty, Translate("Registration"));
            SetDynamicResource(VisualElement.BackgroundColorProperty, "BackgroundColor");

            var detailsGrid = new Grid {
                Style = (Style)StaticResource("TopGridDefault"),
                RowSpacing = 0,
                ColumnSpacing = 10
            };
            for (int row = 0; row < 14; row++) {
                detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var registeredForLabel = new Label { VerticalOptions = LayoutOptions.Center };
            registeredForLabel.SetBinding(Label.TextProperty, Translate("RegisteredFor"));
            registeredForLabel.SetDynamicResource(VisualElement.StyleProperty, "SmallDescriptionLabel");
            AddToGrid(detailsGrid, registeredForLabel, 0, 0, 2);

            var licenceeLabel = new Label();
            licenceeLabel.SetBinding(Label.TextProperty, "ViewModel.Licencee");
            licenceeLabel.Margin = (Thickness)StaticResource("DefaultBottomMargin");
            AddToGrid(detailsGrid, licenceeLabel, 1, 0, 2);

            var identifierCaptionLabel = new Label { VerticalOptions = LayoutOptions.Center };
            identifierCaptionLabel.SetBinding(Label.TextProperty, Translate("Identifier"));
            identifierCaptionLabel.SetDynamicResource(VisualElement.StyleProperty, "SmallDescriptionLabel");
            identifierCaptionLabel.Triggers.Add(CreateMethodTrigger(RegistrationMethod.Mail, Label.TextProperty, Translate("Registration_Mail")));
            identifierCaptionLabel.Triggers.Add(CreateMethodTrigger(RegistrationMethod.Intune, Label.TextProperty, Translate("Registration_Mail")));
            identifierCaptionLabel.Triggers.Add(CreateMethodTrigger(RegistrationMethod.Code, Label.TextProperty, Translate("Registration")));
            AddToGrid(detailsGrid, identifierCaptionLabel, 2, 0, 2);

            var identifierLabel = new Label { VerticalOptions = LayoutOptions.Center };
            identifierLabel.SetBinding(Label.TextProperty, "ViewModel.IdentifierText");
            identifierLabel.Margin = (Thickness)StaticResource("DefaultBottomMargin");
            AddToGrid(detailsGrid, identifierLabel, 3, 0, 2);

            var descriptionCaptionLabel = new Label { VerticalOptions = LayoutOptions.Center };
            descriptionCaptionLabel.SetBinding(Label.TextProperty, Translate("Description"));
            descriptionCaptionLabel.SetDynamicResource(VisualElement.StyleProperty, "SmallDescriptionLabel");
            descriptionCaptionLabel.Triggers.Add(CreateMethodTrigger(RegistrationMethod.Mail, Label.TextProperty, Translate("Region")));
            descriptionCaptionLabel.Triggers.Add(CreateMethodTrigger(RegistrationMethod.Code, VisualElement.IsVisibleProperty, false));
            AddToGrid(detailsGrid, descriptionCaptionLabel, 4, 0, 2);

            var descriptionLabel = new Label();
            descriptionLabel.SetBinding(Label.TextProperty, "ViewModel.Description");
            descriptionLabel.Margin = (Thickness)StaticResource("DefaultBottomMargin");
            descriptionLabel.Triggers.Add(CreateMethodTrigger(RegistrationMethod.Code, VisualElement.IsVisibleProperty, false));
            AddToGrid(detailsGrid, descriptionLabel, 5, 0, 2);

            var registrationIdCaptionLabel = new Label();
            registrationIdCaptionLabel.SetBinding(Label.TextProperty, Translate("RegistrationId"));
            registrationIdCaptionLabel.SetDynamicResource(VisualElement.StyleProperty, "SmallDescriptionLabel");
            AddToGrid(detailsGrid, registrationIdCaptionLabel, 6, 0, 2);

            var registrationIdLabel = new Label();
            registrationIdLabel.SetBinding(Label.TextProperty, "ViewModel.VisibleRegistrationId");
            registrationIdLabel.SetDynamicResource(View.MarginProperty, "DefaultBottomMargin");
            AddToGrid(detailsGrid, registrationIdLabel, 7, 0, 2);

            var registrationDateCaptionLabel = new Label();
            registrationDateCaptionLabel.SetBinding(Label.TextProperty, Translate("RegistrationDate"));
            registrationDateCaptionLabel.SetDynamicResource(VisualElement.StyleProperty, "SmallDescriptionLabel");
            AddToGrid(detailsGrid, registrationDateCaptionLabel, 8, 0, 2);

            var registrationDateLabel = new Label();
            registrationDateLabel.SetBinding(Label.TextProperty, "ViewModel.RegistrationTimeText");
            registrationDateLabel.SetDynamicResource(View.MarginProperty, "DefaultBottomMargin");
            AddToGrid(detailsGrid, registrationDateLabel, 9, 0, 2);

            var lastSynchronizationCaptionLabel = new Label();
            lastSynchronizationCaptionLabel.SetBinding(Label.TextProperty, Translate("LastServiceSynchronization"));
            lastSynchronizationCaptionLabel.SetDynamicResource(VisualElement.StyleProperty, "SmallDescriptionLabel");
            var captionTap = new TapGestureRecognizer();
            captionTap.Tapped += lblLastServiceSynchronization_OnTapped;
            lastSynchronizationCaptionLabel.GestureRecognizers.Add(captionTap);
            AddToGrid(detailsGrid, lastSynchronizationCaptionLabel, 10, 0, 2);

            var lastSynchronizationLabel = new Label();
            lastSynchronizationLabel.SetBinding(Label.TextProperty, new Binding("LastServiceSynchronizationString", source: Translator.Instance));
            lastSynchronizationLabel.SetDynamicResource(View.MarginProperty, "MarginBottomBig");
            var valueTap = new TapGestureRecognizer();
            valueTap.Tapped += lblLastServiceSynchronization_OnTapped;
            lastSynchronizationLabel.GestureRecognizers.Add(valueTap);
            AddToGrid(detailsGrid, lastSynchronizationLabel, 11, 0, 2);

            AddToGrid(detailsGrid, CreateWarningIcon("ViewModel.RemarksFileNotFound"), 12, 0);

            var remarksNotFoundLabel = new Label();
            remarksNotFoundLabel.SetBinding(VisualElement.IsVisibleProperty, "ViewModel.RemarksFileNotFound");
            remarksNotFoundLabel.SetDynamicResource(View.MarginProperty, "DefaultBottomMargin");
            remarksNotFoundLabel.SetBinding(Label.TextProperty, Translate("LoadRemarks_RemarkFileNotFound"));
            AddToGrid(detailsGrid, remarksNotFoundLabel, 12, 1);

            AddToGrid(detailsGrid, CreateWarningIcon("ViewModel.RemarksFileIncompatible"), 13, 0);

            var remarksIncompatibleLabel = new Label();
            remarksIncompatibleLabel.SetBinding(VisualElement.IsVisibleProperty, "ViewModel.RemarksFileIncompatible");
            remarksIncompatibleLabel.SetDynamicResource(View.MarginProperty, "DefaultBottomMargin");
            remarksIncompatibleLabel.SetBinding(Label.TextProperty, Translate("RemarksFileIncompatible"));
            AddToGrid(detailsGrid, remarksIncompatibleLabel, 13, 1);

            var unregisterButton = new Button { VerticalOptions = LayoutOptions.End };
            unregisterButton.SetBinding(Button.TextProperty, Translate("Unregister"));
            unregisterButton.SetBinding(VisualElement.IsVisibleProperty, "ViewModel.AllowLogout");
            unregisterButton.Clicked += RemoveRegistration_OnTapped;
            AddToGrid(detailsGrid, unregisterButton, 14, 0, 2);

            var loadingIndicator = new LoadingIndicator.LoadingIndicator();
            loadingIndicator.SetBinding(LoadingIndicator.LoadingIndicator.IsLoadingProperty, "ViewModel.IsLoading");

            var layoutGrid = new Grid();
            layoutGrid.Children.Add(detailsGrid);
            layoutGrid.Children.Add(loadingIndicator);

            Content = new ScrollView { Content = layoutGrid };
        }

        /// <summary>
        /// Column span is set only when it differs from the default of 1; rows 12 and 13 split into
        /// an icon in column 0 and text in column 1.
        /// </summary>
        private static void AddToGrid(Grid grid, View view, int row, int column, int columnSpan = 1) {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            if (columnSpan != 1) {
                Grid.SetColumnSpan(view, columnSpan);
            }
            grid.Children.Add(view);
        }

        private static Label CreateWarningIcon(string visibilityPath) {
            var icon = new Label();
            icon.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            icon.SetDynamicResource(VisualElement.StyleProperty, "MaterialLabel");
            icon.Text = WarningIcon;
            icon.SetDynamicResource(Label.FontSizeProperty, "TitleFontSize");
            icon.SetDynamicResource(Label.TextColorProperty, "WarningColor");
            return icon;
        }

        /// <summary>
        /// The setter applies only while ViewModel.RegistrationMethod equals the method, so with
        /// Code the description caption and value are hidden.
        /// </summary>
        private static DataTrigger CreateMethodTrigger(RegistrationMethod method, BindableProperty property, object value) {
            var trigger = new DataTrigger(typeof(Label)) {
                Binding = new Binding("ViewModel.RegistrationMethod"),
                Value = method
            };
            trigger.Setters.Add(new Setter { Property = property, Value = value });
            return trigger;
        }

        private static BindingBase Translate(string text) {
            // The call goes through the interface with a null service provider, so the extension
            // must build its binding without one.
            IMarkupExtension<BindingBase> extension = new TranslateExtension { Text = text };
            return extension.ProvideValue(null);
        }

        private static object StaticResource(string key) {
            // The value is read once when the page is built, so unlike SetDynamicResource, later
            // changes to the resource are not applied.
            return Application.Current.Resources[key];
        }
    }
}

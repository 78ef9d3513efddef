/*
 * Builds the list cell for the categories page in code, as a grid of two rows and four columns
 * whose views bind to properties of the cell's item, such as HasStatus, IsCategory, IsSubscribed
 * and HasDescription. Converters and sizes are looked up by key, first in the page's resources and
 * then in the application's. Column 3 is shared: the subscription checkbox shows only for items
 * where IsCategory is true, and the menu label and count frame only where it is false. Data
 * triggers move caption, checkbox, frame and menu when an item lacks a status or has a
 * description. Checkbox changes go to the page's cbxSubscribed_OnCheckedChanged handler.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;

using PRIRADEX.bellatia.MobileClient.Categories.Converter;
using PRIRADEX.bellatia.MobileClient.LoadingIndicator;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.NoEntryAvailable;
using PRIRADEX.bellatia.MobileClient.Styles;


using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Categories
{
    public partial class Categories : ContentPage
    {
        #region -----Private Property-----
        #endregion

        /// <summary>
        /// Looks the key up in the page's own dictionary first, so a page-level entry overrides an
        /// application-wide one with the same key. If neither holds the key, the application
        /// dictionary's indexer throws rather than returning null.
        /// </summary>
        private object GetStaticResource(string key)
        {
            // Resources is checked for null because a page may have no resource dictionary.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Each call creates a new view tree and wraps it in a new ViewCell. The bindings have no
        /// source of their own, so they resolve against whatever BindingContext the cell receives.
        /// </summary>
        private ViewCell LoadCategoryCell()
        {
            var grid = new Grid
            {
                Padding = (Thickness)GetStaticResource("DefaultPadding"),
                ColumnSpacing = 10d,
                RowSpacing = 0d
            };
            // Row 0 holds the main line and row 1 the optional description.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Column 0 is the status icon, column 1 the caption, column 2 the count frame and
            // column 3 the checkbox or menu. Only the caption column is star-sized, so it takes
            // the width left over by the three auto columns.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // status icon
            var statusImage = new SvgCachedImage
            {
                Aspect = Aspect.AspectFit,
                DownsampleHeight = 25d,
                DownsampleToViewSize = true,
                DownsampleUseDipUnits = true,
                HeightRequest = 25d,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(statusImage, 0);
            Grid.SetColumn(statusImage, 0);
            statusImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasStatus"));
            // The "." path hands the whole item to the converter, which picks the image from it.
            statusImage.SetBinding(CachedImage.SourceProperty, new Binding(".", converter: (IValueConverter)GetStaticResource("CnvCategoryStatus")));
            grid.Children.Add(statusImage);

            // caption
            var captionLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(captionLabel, 0);
            Grid.SetColumn(captionLabel, 1);
            captionLabel.SetBinding(Label.TextProperty, new Binding("LocalizedCaption", converter: (IValueConverter)GetStaticResource("CnvIgnoreLineBreak")));
            // When the item has no status, the icon is hidden, so the caption moves to column 0
            // and spans two columns, filling the space the icon would use.
            var noStatusTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("HasStatus"), Value = "False" };
            noStatusTrigger.Setters.Add(new Setter { Property = Grid.ColumnSpanProperty, Value = 2 });
            noStatusTrigger.Setters.Add(new Setter { Property = Grid.ColumnProperty, Value = 0 });
            captionLabel.Triggers.Add(noStatusTrigger);
            grid.Children.Add(captionLabel);

            // description
            var descriptionLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Start
            };
            Grid.SetRow(descriptionLabel, 1);
            Grid.SetColumn(descriptionLabel, 0);
            // The description sits under the icon and caption (columns 0 and 1) and leaves columns
            // 2 and 3 for the right-side controls.
            Grid.SetColumnSpan(descriptionLabel, 2);
            descriptionLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasDescription"));
            descriptionLabel.SetDynamicResource(VisualElement.StyleProperty, "DescriptionLabel");
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("LocalizedDescription", converter: (IValueConverter)GetStaticResource("CnvIgnoreLineBreak")));
            grid.Children.Add(descriptionLabel);

            // subscription checkbox
            var cbxSubscribed = new CheckBox
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(cbxSubscribed, 0);
            Grid.SetColumn(cbxSubscribed, 3);
            // IsChecked is set by the triggers below rather than by a two-way binding, so this
            // handler also runs when a trigger applies the item's IsSubscribed value, not only
            // when the user taps.
            cbxSubscribed.CheckedChanged += cbxSubscribed_OnCheckedChanged;
            // Forced items cannot be toggled: IsForced true gives IsEnabled false.
            cbxSubscribed.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsForced", converter: (IValueConverter)GetStaticResource("CnvNegateBool")));
            cbxSubscribed.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCategory"));

            // With a description, the checkbox spans both rows and aligns to the top, so it stays
            // beside the caption.
            var checkBoxDescriptionTrigger = new DataTrigger(typeof(CheckBox)) { Binding = new Binding("HasDescription"), Value = "True" };
            checkBoxDescriptionTrigger.Setters.Add(new Setter { Property = Grid.RowSpanProperty, Value = 2 });
            checkBoxDescriptionTrigger.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start });
            cbxSubscribed.Triggers.Add(checkBoxDescriptionTrigger);

            var forcedTrigger = new DataTrigger(typeof(CheckBox)) { Binding = new Binding("IsForced"), Value = "True" };
            // A dynamic resource is used, so a change of the DisabledTextColor entry also
            // recolours forced checkboxes.
            forcedTrigger.Setters.Add(new Setter { Property = CheckBox.ColorProperty, Value = new DynamicResource("DisabledTextColor") });
            cbxSubscribed.Triggers.Add(forcedTrigger);

            var subscribedTrigger = new DataTrigger(typeof(CheckBox)) { Binding = new Binding("IsSubscribed"), Value = "True" };
            subscribedTrigger.Setters.Add(new Setter { Property = CheckBox.IsCheckedProperty, Value = true });
            cbxSubscribed.Triggers.Add(subscribedTrigger);

            // This trigger sets unchecked explicitly instead of relying on the value restored when
            // the true trigger deactivates, which could be a state the user set.
            var notSubscribedTrigger = new DataTrigger(typeof(CheckBox)) { Binding = new Binding("IsSubscribed"), Value = "False" };
            notSubscribedTrigger.Setters.Add(new Setter { Property = CheckBox.IsCheckedProperty, Value = false });
            cbxSubscribed.Triggers.Add(notSubscribedTrigger);
            grid.Children.Add(cbxSubscribed);

            // count of subscribed categories
            var countFrame = new Frame
            {
                Padding = new Thickness(5d, 5d, 5d, 5d),
                BackgroundColor = Color.Transparent,
                BorderColor = Color.FromHex("#808080"),
                HasShadow = false,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(countFrame, 0);
            Grid.SetColumn(countFrame, 2);
            // The frame's visibility is the negation of the checkbox's, so the count appears only
            // for items that are not categories.
            countFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCategory", converter: (IValueConverter)GetStaticResource("CnvNegateBool")));
            var frameDescriptionTrigger = new DataTrigger(typeof(Frame)) { Binding = new Binding("HasDescription"), Value = "True" };
            frameDescriptionTrigger.Setters.Add(new Setter { Property = Grid.RowSpanProperty, Value = 2 });
            countFrame.Triggers.Add(frameDescriptionTrigger);

            var countLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center
            };
            countLabel.SetDynamicResource(VisualElement.StyleProperty, "DescriptionLabel");
            // The count is bound without a converter, so the value's own text form is shown.
            countLabel.SetBinding(Label.TextProperty, new Binding("CountSubscribedCategories"));
            countFrame.Content = countLabel;
            grid.Children.Add(countFrame);

            // menu icon
            var menuLabel = new Label
            {
                Text = "\uF142"
            };
            Grid.SetRow(menuLabel, 0);
            // This uses the same column as the checkbox. The opposite IsCategory visibility means
            // only one of the two is shown.
            Grid.SetColumn(menuLabel, 3);
            menuLabel.SetDynamicResource(Label.FontSizeProperty, "FontImageBig");
            menuLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCategory", converter: (IValueConverter)GetStaticResource("CnvNegateBool")));
            menuLabel.SetDynamicResource(VisualElement.StyleProperty, "MaterialLabel");
            menuLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            // As with the frame and checkbox, a description makes the menu span both rows.
            var menuDescriptionTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("HasDescription"), Value = "True" };
            menuDescriptionTrigger.Setters.Add(new Setter { Property = Grid.RowSpanProperty, Value = 2 });
            menuLabel.Triggers.Add(menuDescriptionTrigger);
            grid.Children.Add(menuLabel);

            // The cell shows only the grid. Any tap or context action on the cell would have to be
            // wired by the caller.
            return new ViewCell { View = grid };
        }
    }
}

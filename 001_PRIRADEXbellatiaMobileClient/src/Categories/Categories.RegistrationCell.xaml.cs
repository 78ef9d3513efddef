/*
 * Builds, in code, the list cell that shows one registration: a four-row grid whose left column
 * stacks an identifier, a registration id, the registration method and the registration date, with
 * a status icon and a trailing glyph at the right spanning all rows. Every value is bound against
 * the cell's binding context, so the cell follows the HasNewItems, HasUpdatedItems,
 * RegistrationMethod and other properties of whatever item it is given. Triggers, not code, choose
 * which icon shows and which text the method line gets. Two helpers look up the padding resource
 * and load the embedded SVG icons.
 */
using FFImageLoading.Svg.Forms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PRIRADEX.bellatia.MobileClient.Extensions.Markup;
using PRIRADEX.bellatia.MobileClient.Registration.Enums;

namespace PRIRADEX.bellatia.MobileClient.Categories
{
	public partial class Categories : ContentPage
	{        
		/// <summary>
		/// Each call builds a new ViewCell with its own grid, labels, bindings and triggers, so no
		/// view objects are shared between cells.
		/// </summary>
		private ViewCell CreateRegistrationCell()
		{
			var cell = new ViewCell();

			// The cast assumes FindStaticResource finds a Thickness under DefaultPadding; if it
			// returns null, unboxing it into Thickness throws.
			var grid = new Grid
			{
				Padding = (Thickness)FindStaticResource("DefaultPadding"),
				ColumnSpacing = 10d,
				RowSpacing = 0d
			};
			// Four auto-height rows hold the identifier, registration id, method and date. The
			// star-width column 0 takes the leftover width so its labels truncate, while columns 1
			// and 2 size to the icon and the glyph.
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			var newImage = new SvgCachedImage
			{
				Aspect = Aspect.AspectFit,
				DownsampleHeight = 25d,
				DownsampleToViewSize = true,
				DownsampleUseDipUnits = true,
				HeightRequest = 25d,
				Source = EmbeddedSvg("new.svg"),
				VerticalOptions = LayoutOptions.Center
			};
			// The new icon is visible exactly while HasNewItems is true.
			newImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasNewItems"));
			Grid.SetRow(newImage, 0);
			Grid.SetRowSpan(newImage, 4);
			Grid.SetColumn(newImage, 1);
			grid.Children.Add(newImage);

			// The modified icon sits in the same cell as the new icon and starts hidden. Its
			// trigger shows it only when HasNewItems is false and HasUpdatedItems is true, so the
			// two icons never appear together: with both flags true, only the new icon shows.
			var modifiedImage = new SvgCachedImage
			{
				Aspect = Aspect.AspectFit,
				DownsampleHeight = 25d,
				DownsampleToViewSize = true,
				DownsampleUseDipUnits = true,
				HeightRequest = 25d,
				IsVisible = false,
				Source = EmbeddedSvg("mod.svg"),
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(modifiedImage, 0);
			Grid.SetRowSpan(modifiedImage, 4);
			Grid.SetColumn(modifiedImage, 1);
			var modifiedTrigger = new MultiTrigger(typeof(SvgCachedImage));
			modifiedTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("HasNewItems"), Value = "false" });
			modifiedTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("HasUpdatedItems"), Value = "true" });
			modifiedTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
			modifiedImage.Triggers.Add(modifiedTrigger);
			grid.Children.Add(modifiedImage);

			var chevronLabel = new Label
			{
				Text = "\uF142",
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetRow(chevronLabel, 0);
			Grid.SetRowSpan(chevronLabel, 4);
			Grid.SetColumn(chevronLabel, 2);
			chevronLabel.SetDynamicResource(Label.FontSizeProperty, "FontImageBig");
			chevronLabel.SetDynamicResource(VisualElement.StyleProperty, "MaterialLabel");
			chevronLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
			grid.Children.Add(chevronLabel);

			var identifierLabel = new Label
			{
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetRow(identifierLabel, 0);
			Grid.SetColumn(identifierLabel, 0);
			// By default the identifier sits in column 0 only. When both flags are false neither
			// icon is shown, and the trigger widens the label across columns 0 and 1 so it can use
			// the empty icon column before truncating.
			identifierLabel.SetBinding(Label.TextProperty, new Binding("VisualizeIdentifier"));
			var identifierTrigger = new MultiTrigger(typeof(Label));
			identifierTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("HasNewItems"), Value = "false" });
			identifierTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("HasUpdatedItems"), Value = "false" });
			identifierTrigger.Setters.Add(new Setter { Property = Grid.ColumnSpanProperty, Value = 2 });
			identifierTrigger.Setters.Add(new Setter { Property = Grid.ColumnProperty, Value = 0 });
			identifierLabel.Triggers.Add(identifierTrigger);
			grid.Children.Add(identifierLabel);

			var registrationIdLabel = new Label();
			Grid.SetRow(registrationIdLabel, 1);
			Grid.SetColumn(registrationIdLabel, 0);
			// Produces "label: value" text, for example "Registration ID: 1234" when the
			// translated key gives "Registration ID" and VisibleRegistrationId is 1234.
			var registrationIdBinding = new MultiBinding { StringFormat = "{0}: {1}" };
			registrationIdBinding.Bindings.Add(Translate("RegistrationId"));
			registrationIdBinding.Bindings.Add(new Binding("VisibleRegistrationId"));
			registrationIdLabel.SetBinding(Label.TextProperty, registrationIdBinding);
			grid.Children.Add(registrationIdLabel);

			var registrationMethodLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation };
			Grid.SetRow(registrationMethodLabel, 2);
			Grid.SetColumn(registrationMethodLabel, 0);
			// This fallback text, ending in "n/a", stays in place while RegistrationMethod matches
			// none of the three DataTriggers below. A matching trigger replaces Text with its own
			// MultiBinding and restores this one when the value stops matching.
			var unknownMethodBinding = new MultiBinding { StringFormat = "{0}: n/a" };
			unknownMethodBinding.Bindings.Add(Translate("RegistrationMethod"));
			registrationMethodLabel.SetBinding(Label.TextProperty, unknownMethodBinding);

			var mailBinding = new MultiBinding { StringFormat = "{0}: {1}" };
			mailBinding.Bindings.Add(Translate("RegistrationMethod"));
			mailBinding.Bindings.Add(Translate("Registration_Mail"));
			var mailTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("RegistrationMethod"), Value = RegistrationMethod.Mail };
			mailTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = mailBinding });
			registrationMethodLabel.Triggers.Add(mailTrigger);

			// For the code method, the bound code is appended in parentheses, giving the form
			// "method: code registration (value)".
			var codeBinding = new MultiBinding { StringFormat = "{0}: {1} ({2})" };
			codeBinding.Bindings.Add(Translate("RegistrationMethod"));
			codeBinding.Bindings.Add(Translate("Registration_CodeRegistration"));
			codeBinding.Bindings.Add(new Binding("ObfuscatedCode"));
			var codeTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("RegistrationMethod"), Value = RegistrationMethod.Code };
			codeTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = codeBinding });
			registrationMethodLabel.Triggers.Add(codeTrigger);

			var intuneBinding = new MultiBinding { StringFormat = "{0}: {1}" };
			intuneBinding.Bindings.Add(Translate("RegistrationMethod"));
			intuneBinding.Bindings.Add(Translate("MicrosoftIntune"));
			var intuneTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("RegistrationMethod"), Value = RegistrationMethod.Intune };
			intuneTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = intuneBinding });
			registrationMethodLabel.Triggers.Add(intuneTrigger);
			grid.Children.Add(registrationMethodLabel);

			var registrationDateLabel = new Label();
			Grid.SetRow(registrationDateLabel, 3);
			Grid.SetColumn(registrationDateLabel, 0);
			var registrationDateBinding = new MultiBinding { StringFormat = "{0}: {1}" };
			registrationDateBinding.Bindings.Add(Translate("RegistrationDate"));
			registrationDateBinding.Bindings.Add(new Binding("RegisteredOnText"));
			registrationDateLabel.SetBinding(Label.TextProperty, registrationDateBinding);
			grid.Children.Add(registrationDateLabel);

			cell.View = grid;
			return cell;
		}

		/// <summary>
		/// Checks the page's own resources first and then the application's resources, so a
		/// page-level key hides an application-level key of the same name. Returns null when
		/// neither dictionary holds the key.
		/// </summary>
		private object FindStaticResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;

			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;

			return null;
		}

		/// <summary>
		/// Runs the markup extension outside XAML by calling ProvideValue directly with a null
		/// service provider, setting only FileName, and casts the result to ImageSource.
		/// </summary>
		private static ImageSource EmbeddedSvg(string fileName)
		{
			return (ImageSource)((IMarkupExtension)new EmbeddedSvgImageExtension { FileName = fileName }).ProvideValue(null);
		}
    }
}

/*
 * Builds a page that lists third-party licenses. The page is its own binding context and exposes a
 * view model. The view model's list is filled first with fixed cross-platform entries, then with
 * entries returned by the platform's application info, and is finally replaced by a copy sorted by
 * name. Tapping a row clears the selection and tries to open that entry's link, showing an alert
 * if this fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRADEX.bellatia.MobileClient.DependencyServices;
using PRIRADEX.bellatia.MobileClient.Essentials;
using PRIRADEX.bellatia.MobileClient.Licenses.Models;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Properties;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Licenses
{
	public partial class Licenses : ContentPage
	{
		/// <summary>
		/// The binding runs one way to source, so the page pushes its view model out to a binding
		/// target rather than taking one in.
		/// </summary>
		public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(nameof(ViewModel), typeof(ViewModel), typeof(Licenses), null, BindingMode.OneWayToSource);

		public ViewModel ViewModel
		{
			get => (ViewModel) GetValue(ViewModelProperty);
			set => SetValue(ViewModelProperty, value);
		}

		public Licenses ()
		{
			InitializeComponent();
			
			BindingContext = this;
			ViewModel	   = new ViewModel();
			
			SetCrossPlatformLicenses();
			
			var applicationLicenses = ApplicationInfo.Instance.GetLicenses();

			foreach (var nativeLicense in applicationLicenses)
			{
				ViewModel.Licenses.Add(nativeLicense);
			}

			// Adding items to the list raises no change notice, but assigning a new sorted list
			// does, because the setter compares references. OrderBy is stable and uses the default
			// string comparer, so entries with a null name come first.
			ViewModel.Licenses = ViewModel.Licenses.OrderBy(x => x.Name).ToList();
		}

		private void SetCrossPlatformLicenses()
		{
			ViewModel.Licenses.Add(new License
			{
				Name        = "Xamarin SDK",
				LicenseName = "The MIT License (MIT)",
				Copyright   = "Copyright (c) .NET Foundation Contributors",
				Link        = "https://raw.githubusercontent.com/xamarin/Xamarin.Forms/master/LICENSE"
			});
			ViewModel.Licenses.Add(new License
			{
				Name        = "Xamarin.Essentials",
				LicenseName = "The MIT License (MIT)",
				Copyright   = "Copyright (c) Microsoft Corporation",
				Link        = "https://raw.githubusercontent.com/xamarin/Essentials/develop/LICENSE"
			});
			ViewModel.Licenses.Add(new License
			{
				Name        = "SQLite-net",
				LicenseName = "The MIT License (MIT)",
				Copyright   = "Copyright (c) Krueger Systems, Inc.",
				Link        = "https://raw.githubusercontent.com/praeclarum/sqlite-net/master/LICENSE.txt"
			});
			ViewModel.Licenses.Add(new License
			{
				Name        = "Newtonsoft.Json",
				LicenseName = "The MIT License (MIT)",
				Copyright   = "Copyright (c) 2007 James Newton-King",
				Link        = "https://raw.githubusercontent.com/JamesNK/Newtonsoft.Json/master/LICENSE.md"
			});
			ViewModel.Licenses.Add(new License
			{
				Name        = "Visual Studio App Center SDK for .NET",
				LicenseName = "MIT License",
				Copyright   = "Copyright (c) Microsoft Corporation",
				Link        = "https://raw.githubusercontent.com/Microsoft/AppCenter-SDK-DotNet/master/license.txt"
			});
			ViewModel.Licenses.Add(new License
			{
				Name        = "SkiaSharp",
				LicenseName = "MIT License",
				Copyright   = "Copyright (c) 2015-2016 Xamarin, Inc.; 2017 - 2018 Microsoft Corporation.",
				Link        = "https://raw.githubusercontent.com/mono/SkiaSharp/master/LICENSE.md"
			});
			ViewModel.Licenses.Add(new License
			{
				Name        = "FFImageLoading - Fast & Furious Image Loading",
				LicenseName = "The MIT License (MIT)",
				Copyright   = "Copyright (c) 2015 Daniel Luberda & Fabien Molinet",
				Link        = "https://raw.githubusercontent.com/luberda-molinet/FFImageLoading/master/LICENSE.md"
			});
			ViewModel.Licenses.Add(new License
			{
				Name        = "Google Material Design Icons",
				LicenseName = "Apache 2.0 License",
				Link        = "https://raw.githubusercontent.com/google/material-design-icons/master/LICENSE"
			});
			ViewModel.Licenses.Add(new License
			{
				Name        = "Material Design Icons",
				LicenseName = "Apache 2.0 License",
				Link        = "https://raw.githubusercontent.com/Templarian/MaterialDesign/master/LICENSE"
			});
		}

		private async void lsvLicenses_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (e.SelectedItem == null)
			{
				return;
			}

			// Clearing the selection lets the same row be tapped again. Doing so raises this
			// handler once more with a null item, which the check above returns from.
			lsvLicenses.SelectedItem = null;

			var licenseModel = (License) e.SelectedItem;

			// A false result means the link could not be opened, and the alert then uses the
			// entry's name as its title.
			if (!await EssentialsFactory.CurrentEssentials().TryOpenUriAsync(licenseModel.Link))
			{
				await DisplayAlert(licenseModel.Name, Properties.Resources.OpenLinkFailed, Properties.Resources.Cancel);
			}
		}
	}
	
	public class ViewModel : NotifyProperty
	{
		public IList<License> Licenses
		{
			get => _licenses;
			// Notifies only when a different list instance is assigned. Assigning the same list
			// again, even after its contents have changed, raises nothing.
			set => NotifyIf(!Equals(_licenses, value), () => _licenses = value);
		}
		private IList<License> _licenses = new List<License>();
	}
}

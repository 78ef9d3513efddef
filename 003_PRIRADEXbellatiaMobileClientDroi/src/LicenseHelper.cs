/*
 * Supplies the Android-only package licences to shared code. The assembly Dependency attribute
 * registers the class with the Xamarin.Forms DependencyService, so the shared project can obtain
 * it through its ILicenseHelper interface.
 */
using System.Collections.Generic;
using PRIRADEX.bellatia.MobileClient.Droid.Service.Interfaces;
using PRIRADEX.bellatia.MobileClient.Licenses.Models;

[assembly: Xamarin.Forms.Dependency(typeof(PRIRADEX.bellatia.MobileClient.Droid.LicenseHelper))]
namespace PRIRADEX.bellatia.MobileClient.Droid
{
	/// <summary>
	/// Licences of the packages only the Android app uses.
	/// </summary>
	public class LicenseHelper : ILicenseHelper
	{
		/// <summary>
		/// Builds a new list with a single entry on every call, so a caller can change the result
		/// without affecting later calls.
		/// </summary>
		public List<License> GetLicenses()
		{
			return new List<License>
			{
				new License
				{
					Name = "Active Directory Authentication Library (ADAL) for .NET",
					LicenseName = "The MIT License (MIT)",
					Copyright = "Copyright (c) Microsoft Corporation",
					Link = "https://raw.githubusercontent.com/AzureAD/azure-activedirectory-library-for-dotnet/master/LICENSE"
				}
			};
		}
	}
}

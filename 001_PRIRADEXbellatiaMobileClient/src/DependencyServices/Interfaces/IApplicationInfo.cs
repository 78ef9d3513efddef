/*
 * Contract for app version and name strings, an asynchronous store-entry open, and a license list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.DependencyServices.Interfaces {
	public interface IApplicationInfo {
		string AppVersion();

		string AppName();

		Task OpenStoreEntry();

		List<Licenses.Models.License> GetLicenses();
	}
}

/*
 * Contract with one call that returns the platform's current CultureInfo.
 */
using System.Globalization;

namespace PRIRADEX.bellatia.MobileClient.DependencyServices.Interfaces {
	public interface ILocalize {
		CultureInfo GetCurrentCultureInfo();
	}
}

/*
 * Supplies extra license entries that ApplicationInfo appends to its fixed list.
 */
using System.Collections.Generic;
using PRIRADEX.bellatia.MobileClient.Licenses.Models;

namespace PRIRADEX.bellatia.MobileClient.Droid.Service.Interfaces
{
    public interface ILicenseHelper
    {
        List<License> GetLicenses();
    }
}

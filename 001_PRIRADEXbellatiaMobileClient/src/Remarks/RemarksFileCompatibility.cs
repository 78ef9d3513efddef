/*
 * Decides whether a remarks data version lies within the range bounded by
 * Constants.MinCompatibleDataVersion and MaxCompatibleDataVersion. StartUpCheck re-tests only the
 * stored remarks files already flagged IsIncompatible against the current range. Files that now
 * pass have the flag cleared and both timestamps reset to DateTime.MinValue, so the next update
 * fetch treats them as never fetched. The overall result goes to
 * RemarkState.Instance.IsRemarksFileCompatible. If any file is newer than the maximum,
 * Helper.ShowUpdateInfo is called.
 */
using PRIRADEX.bellatia.MobileClient.ErrorLogging;
using PRIRADEX.bellatia.MobileClient.Helpers;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Models.XmlFileVersion;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;
using System;

namespace PRIRADEX.bellatia.MobileClient.Remarks
{
    public static class RemarksFileCompatibility
    {
        public static bool IsCompatible(Version version)
        {
            // A null version is logged and reported as incompatible instead of throwing.
            if (version == null)
            {
                CloudLogger.LogException(new ArgumentException("Invalid remarks file version. Must be in format 'x.x'."), "08E9");
                return false;
            }

            return IsCompatible(new XmlFileVersion(version));
        }

        public static void StartUpCheck()
        {
            var hasIncompatibleRemarksFile = false;
            bool hasIncompatibleFileWithGreaterMajorVersion = false;

            // Built once outside the loop for the greater-than comparison.
            var maxDataVersion = new XmlFileVersion(Constants.MaxCompatibleDataVersion);

            // Only search through files for incompatible remarks
            foreach (var remarksFile in DatabaseFactory.CurrentDatabase().RemarksFiles.Items)
            {
                if (remarksFile.Value.Flags.HasFlag(RemarksFileFlags.IsIncompatible))
                {
                    var fileVersion = new XmlFileVersion(remarksFile.Value.Version);
                    if (!IsCompatible(remarksFile.Value.Version))
                    {
                        // Only files newer than the maximum trigger the update prompt; files below
                        // the minimum just keep the incompatible flag.
                        if (fileVersion.CompareTo(maxDataVersion) == VersionComparison.GreaterThan)
                        {
                            hasIncompatibleFileWithGreaterMajorVersion = true;
                        }
                        hasIncompatibleRemarksFile = true;
                    }
                    else
                    {
                        // Remove flag
                        remarksFile.Value.Flags &= ~RemarksFileFlags.IsIncompatible;

                        // Clear out the LastModified and LastUpdate dates to prepare for a fresh update fetch
                        remarksFile.Value.LastModified = DateTime.MinValue;
                        remarksFile.Value.LastUpdate = DateTime.MinValue;
                    }
                }
            }

            // Unflagged files are not re-checked, so the result reflects only files that still
            // fail after re-testing.
            RemarkState.Instance.IsRemarksFileCompatible = !hasIncompatibleRemarksFile;

            if (hasIncompatibleFileWithGreaterMajorVersion)
            {
                // Run up to date check
                Helper.ShowUpdateInfo();
            }
        }

        private static bool IsCompatible(XmlFileVersion dataVersion)
        {
            return dataVersion.IsVersionInOrBetween(new XmlFileVersion(Constants.MinCompatibleDataVersion), new XmlFileVersion(Constants.MaxCompatibleDataVersion));
        }
    }
}

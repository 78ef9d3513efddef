/*
 * Parses and compares two-part major.minor versions, built either from a Version or from a string.
 * A string that does not match is logged and leaves the -1/-1 sentinel. CompareTo checks the
 * sentinel first, then the major part, then the minor part. IsVersionInOrBetween builds an
 * inclusive range test from two CompareTo calls.
 */
using System;
using System.Text.RegularExpressions;

using PRIRADEX.bellatia.MobileClient.ErrorLogging;

namespace PRIRADEX.bellatia.MobileClient.Models.XmlFileVersion
{
    /// <summary>
    /// Stores and compares MMS xml file version objects
    /// </summary>
    public class XmlFileVersion
    {
        #region Properties
        public int Major { get; }
        public int Minor { get; }
        #endregion
        #region Constructors
        /// <summary>
        /// Build and Revision are dropped; only Major and Minor are kept.
        /// </summary>
        public XmlFileVersion(Version version)
        {
            Major = version.Major;
            Minor = version.Minor;
        }

        public XmlFileVersion(string version)
        {
            // The pattern has no anchors, so it takes the first digits-dot-digits run anywhere in
            // the text. For example, "v1.2.3" gives Major 1 and Minor 2.
            Match match = Regex.Match(version, @"(?<Major>\d+)\x2E(?<Minor>\d+)");
            if (match.Success)
            {
                Major = int.Parse(match.Groups["Major"].Value);
                Minor = int.Parse(match.Groups["Minor"].Value);
            }
            else
            {
                // -1 marks a failed parse. CompareTo returns IsNotAVersion whenever this object
                // holds it.
                Major = -1;
                Minor = -1;
                CloudLogger.LogException(new ArgumentException("Invalid xml file version. Must be in format 'x.x'."),
                    "E891");
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// compares the current XmlFileVersion to the candidate version
        /// </summary>
        /// <param name="candidate">version to compare with</param>
        /// <returns>the result of the comparison</returns>
        public VersionComparison CompareTo(XmlFileVersion candidate)
        {
            if (Major == -1 || Minor == -1)
            {
                return VersionComparison.IsNotAVersion;
            }

            // Example: 2.3 against 2.1 hits the Minor branch and gives GreaterThan. 2.3 against
            // 3.0 falls through to LessThan because 2 < 3.
            if (Major == candidate.Major && Minor == candidate.Minor)
            {
                return VersionComparison.Equal;
            }
            else if (Major == candidate.Major && Minor > candidate.Minor)
            {
                return VersionComparison.GreaterThan;
            }
            else if (Major > candidate.Major)
            {
                return VersionComparison.GreaterThan;
            }
            else if (Major == candidate.Major && Minor < candidate.Minor || Major < candidate.Major)
            {
                return VersionComparison.LessThan;
            }
            else
            {
                return VersionComparison.LessThan;
            }
        }

        /// <summary>
        /// returns a boolean indicating whether the specified version is in between the minVersion and maxVersion versions
        /// </summary>
        /// <param name="minVersion">minimum version</param>
        /// <param name="maxVersion">maximum version</param>
        /// <returns>boolean</returns>
        public bool IsVersionInOrBetween(XmlFileVersion minVersion, XmlFileVersion maxVersion)
        {
            // Example: 1.5 between 1.5 and 2.0 gives Equal, then LessThan, so the result is true.
            // An unparsed version gives IsNotAVersion on both checks and so false.
            var lowerVersionCheck = CompareTo(minVersion);
            var greaterVersionCheck = CompareTo(maxVersion);

            var moreThanMin = lowerVersionCheck == VersionComparison.GreaterThan || lowerVersionCheck == VersionComparison.Equal;
            var lessThanMax = greaterVersionCheck == VersionComparison.LessThan || greaterVersionCheck == VersionComparison.Equal;

            return moreThanMin && lessThanMax;
        }
        #endregion
    }
}

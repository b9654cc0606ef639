namespace Zalbevan
{
    using System;

    public enum SoftwareVersionComparerResult
    {
        Version1IsHigher = 0,
        Version2IsHigher = 1,
        Versions1And2AreSame = 2,
        /// <summary>
        /// Implicitly 3, following the explicit values above.
        /// </summary>
        VersionStringsBroken,
    }

    /// <summary>
    /// Version comparer that pads version strings with fewer than three dots with missing ".0" parts
    /// before comparing them.
    /// </summary>
    public static class SoftwareVersionComparer
    {
        /// <summary>
        /// Compare two version strings.
        /// </summary>
        /// <param name="versionString1">First version string to compare.</param>
        /// <param name="versionString2">Second version string to compare.</param>
        /// <returns>A <see cref="SoftwareVersionComparerResult"/> value.</returns>
        public static SoftwareVersionComparerResult CompareVersions(String versionString1, String versionString2)
        {
            // Parts are padded to four, as System.Version counts a missing part below zero: "5"
            // becomes "5.0.0.0", "5.1.2" becomes "5.1.2.0"; three or more dots pass unchanged.
            String Fix(String versionString)
            {
                switch (StringExtensions.GetCharacterCount(versionString, '.'))
                {
                    case 0:
                        return versionString + ".0.0.0";
                    case 1:
                        return versionString + ".0.0";
                    case 2:
                        return versionString + ".0";
                    default:
                        return versionString;
                }
            }

            try
            {
                versionString1 = versionString1?.Trim();
                versionString2 = versionString2?.Trim();

                // Null, empty or whitespace-only strings count as broken.
                if (String.IsNullOrEmpty(versionString1) || String.IsNullOrEmpty(versionString2))
                {
                    return SoftwareVersionComparerResult.VersionStringsBroken;
                }

                versionString1 = Fix(versionString1);
                versionString2 = Fix(versionString2);

                var version1 = new Version(versionString1);
                var version2 = new Version(versionString2);

                var comparison = version1.CompareTo(version2);

                return comparison == 0
                    ? SoftwareVersionComparerResult.Versions1And2AreSame
                    : (comparison > 0
                          ? SoftwareVersionComparerResult.Version1IsHigher
                          : SoftwareVersionComparerResult.Version2IsHigher);
            }
            catch (Exception e)
            {
                Tracer.Warning(e, $"Version strings were broken. Version string 1: {versionString1} Version string 2: {versionString2}");
                return SoftwareVersionComparerResult.VersionStringsBroken;
            }
        }
    }
}

/*
 * Compares two dotted version strings and reports whether the first is older than, equal to or
 * newer than the second. It returns Error for empty or unparsable input.
 */
using System;

namespace Zalbevan
{
    public static class SoftwareVersionComparer
    {
        public static SoftwareVersionComparerResult CompareVersions(String versionString1, String versionString2)
        {
            String Fix(String a)
            {
                switch (a.GetCharacterCount('.'))
                {
                    case 0: return a + ".0.0.0";
                    case 1: return a + ".0.0";
                    case 2: return a + ".0";
                    default: return a;
                }
            }

            Int32 result;
            try
            {
                versionString1 = versionString1?.Trim();
                versionString2 = versionString2?.Trim();

                if (String.IsNullOrEmpty(versionString1) || String.IsNullOrEmpty(versionString2))
                {
                    return SoftwareVersionComparerResult.Error;
                }

                versionString1 = Fix(versionString1);
                versionString2 = Fix(versionString2);

                // Non-numeric parts, or more than four parts, throw here and are reported as
                // Error.
                var v1 = new Version(versionString1);
                var v2 = new Version(versionString2);
                result = v1.CompareTo(v2);
            }
            catch (Exception exception)
            {
                Tracer.Warning(exception, $"Version check failed for '{versionString1}' '{versionString2}'");
                return SoftwareVersionComparerResult.Error;
            }

            return result < 0 ? SoftwareVersionComparerResult.CurrentIsOlder : result == 0 ? SoftwareVersionComparerResult.Equal : SoftwareVersionComparerResult.CurrentIsNewer;
        }
    }
}

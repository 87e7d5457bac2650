using System;

namespace DalteVik.Helper
{
    /// <summary>
    /// Compares dotted version strings part by part; a missing part counts as 0, and a part that is
    /// not a number is compared as text.
    /// </summary>
    public class VersionHelper
    {
        /// <summary>
        /// Returns less than 0 when versionA is older than versionB, 0 when they are the same and
        /// more than 0 when it is newer. The product id names whose version it is (-1 for none).
        /// </summary>
        public int CompareVersions(string versionA, string versionB, int productId)
        {
            string[] partsA = (versionA ?? "").Trim().Split('.');
            string[] partsB = (versionB ?? "").Trim().Split('.');
            for (int i = 0; i < Math.Max(partsA.Length, partsB.Length); i++)
            {
                string a = i < partsA.Length ? partsA[i].Trim() : "0";
                string b = i < partsB.Length ? partsB[i].Trim() : "0";
                long numberA, numberB;
                int result = long.TryParse(a, out numberA) && long.TryParse(b, out numberB)
                    ? numberA.CompareTo(numberB)
                    : string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
                if (result != 0)
                    return Math.Sign(result);
            }
            return 0;
        }

        public bool IsNewVersionEqualOrGreater(string minimumVersion, string version, int productId)
        {
            return CompareVersions(version, minimumVersion, productId) >= 0;
        }
    }
}

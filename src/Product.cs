/*
 * Extracts the product version from the VAL_PRODUCT_VERSION #define in the VersionInfo.Version
 * text and caches it for WrapInputs.
 */
using System;
using System.Text.RegularExpressions;
using UiPath.WebAppDotNetHook.Resources;

namespace UiPath.WebAppDotNetHook
{
    class Product
    {
        public static string Version
        {
            get
            {
                // A null result is not cached, so parsing is tried again on the next access.
                if (_version == null)
                {
                    _version = GetProductVersionString();
                }
                return _version;
            }
        }

        // private parts

        static string _version = null;


        static string GetProductVersionString()
        {
            string versionInfo = VersionInfo.Version;
            Regex reg = new Regex(@"#define VAL_PRODUCT_VERSION ""(.*)""", RegexOptions.Compiled);
            MatchCollection coll = reg.Matches(versionInfo);
            // Exactly one match is needed; zero or several matches give null.
            if (coll.Count != 1 || coll[0].Groups.Count != 2)
            {
                return null;
            }
            // "1, 2, 3" becomes "1_2_3".
            return coll[0].Groups[1].Value.Replace(", ", "_");
        }
    }
}

/*
 * Builds a diagnostic request URL from the settings' data pairs and reads a numeric "version"
 * attribute from an XML element; the two static helpers share no state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using System.Globalization;

namespace GarmeTo.Tools
{
    public class ApiHelper
    {
        public static string GetRequestStringForTesting(GarmeToRequestSettings settings)
        {

            StringBuilder sb = new StringBuilder("?");

            // add all values out of data (must be first because we use the first element as the first part)
            foreach (string key in settings.data.AllKeys)
            {
                sb.AppendFormat("{0}={1}&", key, settings.data[key]);
            }

            // With no data keys this strips the "?" itself, leaving the bare ApiUrl.
            sb.Remove(sb.Length - 1, 1);                                         // remove last &
            try
            {
                return Uri.EscapeUriString(settings.ApiUrl + sb);
            }
            catch (UriFormatException)
            {
                // If escaping the full URL fails, only the base URL is returned, dropping all
                // parameters.
                return Uri.EscapeUriString(settings.ApiUrl);
            }
        }

        public static bool ExtractVersionFromXml(XElement xml, out double versionDouble)
        {
            bool hasVersion = false;
            versionDouble = 0; // default

            // try to read version string
            if (xml.Attribute("version") != null)
            {
                if (!string.IsNullOrEmpty(xml.Attribute("version").Value))
                {
                    hasVersion = true;
                    // True is returned once the attribute is non-empty even if parsing fails, e.g.
                    // "abc" gives true with 0, while "1.5" gives 1.5.
                    double.TryParse(xml.Attribute("version").Value, NumberStyles.Any, CultureInfo.InvariantCulture, out versionDouble);
                }
            }

            return hasVersion;
        }


    }
}

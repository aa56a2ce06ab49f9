/*
 * Reads a promotion's target, image, button text and display window from an XML element. Child
 * elements that are absent leave the defaults in place, so a promotion with no dates is
 * open-ended.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace PelbeLio.ApiDefaults.Model
{
    class Promotion
    {
        public string targetUrl = null;
        public string imageUrl = null;
        public string buttonText = null;

        public string IgnoreKey {
            get { return targetUrl; }
        }

        public DateTime from = DateTime.MinValue;
        public DateTime until = DateTime.MaxValue;

        public const string KEY_LASTPROMOTIONSHOWN = "key_lastpromoshowndate_";
        public const string KEYPROMOSHOWNTIMES = "key_promoshowntimes_";

        /// <summary>
        /// With a null targetUrl this yields just the prefix, because string concatenation treats
        /// null as empty.
        /// </summary>
        public string ShownTimesKeyString {
            get { return KEYPROMOSHOWNTIMES + targetUrl; }
        }

        public Promotion(XElement xElement)
        {
            if (xElement.Element("target") != null)
            {
                targetUrl = xElement.Element("target").Value;
            }
            if (xElement.Element("image") != null)
            {
                imageUrl = xElement.Element("image").Value;
            }
            if (xElement.Element("buttontext") != null)
            {
                buttonText = xElement.Element("buttontext").Value;
            }
            if (xElement.Element("from") != null)
            {
                // The date must be exactly day.month.four-digit-year, and anything else makes
                // ParseExact throw FormatException.
                from =
                    DateTime.ParseExact(xElement.Element("from").Value, "dd.MM.yyyy", CultureInfo.InvariantCulture);
            }
            if (xElement.Element("until") != null)
            {
                // The end time is set to 23:59:59 so the whole final day stays inside the window,
                // while from starts at midnight.
                until =
                    DateTime.ParseExact(xElement.Element("until").Value + " 23:59:59", "dd.MM.yyyy HH:mm:ss",
                        CultureInfo.InvariantCulture);
            }
        }
    }
}

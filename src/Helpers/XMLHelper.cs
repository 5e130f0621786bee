using System;
using System.Globalization;
using System.Xml;

namespace Ixmebex.Helpers
{
    /// <summary>
    /// Saves and loads times in XML as UTC text such as "2016-12-13T15:26:27.000000Z". A value
    /// loads only when it names its zone ("Z" or an offset such as "+12:00"); a missing value, a
    /// value with no zone, or text that does not parse gives the default.
    /// </summary>
    public static class XMLHelper
    {
        #region Constants
        private const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss.ffffff'Z'";
        #endregion

        #region Load
        public static DateTime LoadAttribute(XmlElement e, string sName, DateTime nDefault)
        {
            DateTime result;
            if (!TryParseUtc(e.GetAttribute(sName), out result))
            {
                result = nDefault;
            }
            return result;
        }

        public static DateTime LoadElement(XmlElement e, string sName, DateTime nDefault, bool bLogIfMissing)
        {
            XmlElement child = e[sName];
            DateTime result;
            if (!TryParseUtc(child == null ? null : child.InnerText, out result))
            {
                if (bLogIfMissing)
                {
                    WindowsEvent.Log("XMLHelper.LoadElement: <" + sName + "> in <" + e.Name + "> is missing or holds no time with a zone", 0);
                }
                result = nDefault;
            }
            return result;
        }

        /// <summary>
        /// Text with a zone comes back as its UTC instant. Text without one parses with an
        /// Unspecified kind, which is refused like text that does not parse.
        /// </summary>
        private static bool TryParseUtc(string sText, out DateTime result)
        {
            return DateTime.TryParse(sText, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out result)
                && result.Kind == DateTimeKind.Utc;
        }
        #endregion

        #region Save
        public static void SaveAttribute(ref XmlDocument doc, ref XmlElement e, string sName, DateTime value)
        {
            e.SetAttribute(sName, ToXmlText(value));
        }

        public static void SaveElement(ref XmlDocument doc, ref XmlElement e, string sName, DateTime value)
        {
            XmlElement child = doc.CreateElement(sName);
            child.InnerText = ToXmlText(value);
            e.AppendChild(child);
        }

        private static string ToXmlText(DateTime value)
        {
            return value.ToUniversalTime().ToString(DateTimeFormat, CultureInfo.InvariantCulture);
        }
        #endregion
    }
}

/*
 * Holds one license record: a signature string plus the host, user and date it covers. Records
 * travel as XmlSerializer XML, stored as Base64 of the UTF-16 text so they fit a registry string
 * value. GetLicenseData builds the exact text that the signature is checked against.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using System.Text;

namespace FilterWebPart.Licensing
{
    [Serializable()]
    public class LicenseData
    {
        private string license;
        private string host;
        private string user;
        private DateTime date;

        public string License
        {
            get { return license; }
            set { license = value; }
        }

        public string Host
        {
            get { return host; }
            set { host = value; }
        }

        public string User
        {
            get { return user; }
            set { user = value; }
        }

        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        /// <summary>
        /// Concatenates host, user and the UTC date in round-trip ("o") format with no separators.
        /// It uses en-US formatting without user overrides, so the text comes out the same on any
        /// machine. Signer and verifier must build this text identically, or verification fails.
        /// </summary>
        public static string GetLicenseData(string host, string user, DateTime date)
        {
            var format = new CultureInfo("en-US", false).DateTimeFormat;
            return string.Format("{0}{1}{2}", host, user, date.ToUniversalTime().ToString("o", format));
        }

        public string GetLicenseData()
        {
            return GetLicenseData(host, user, date);
        }

        public string Save()
        {
            var serializer = new XmlSerializer(typeof(LicenseData));
            using (var textWriter = new StringWriter())
            {
                serializer.Serialize(textWriter, this);
                return textWriter.ToString();
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when the text is not a serialized LicenseData.
        /// </summary>
        public static LicenseData Load(string data)
        {
            var serializer = new XmlSerializer(typeof(LicenseData));
            using (var textReader = new StringReader(data))
            {
                return (LicenseData)serializer.Deserialize(textReader);
            }
        }

        public string SaveAsBase64String()
        {
            // The UTF-16 (Encoding.Unicode) encoding must match LoadFromBase64String, or the
            // decoded text will not be valid XML.
            return Convert.ToBase64String(Encoding.Unicode.GetBytes(Save()));
        }

        public static LicenseData LoadFromBase64String(string data)
        {
            return Load(Encoding.Unicode.GetString(Convert.FromBase64String(data)));
        }
    }
}

/*
 * Keeps a date in the registry, DES-encrypted and written to both registry views, and reads it
 * back for License.IsTrialExpired. The key path and value name are decoded from Base64 UTF-16
 * constants on each access. The encryption key is derived through CryptoProvider from the encoded
 * value-name constant itself. Reading falls back to DateTime.MinValue whenever anything is missing
 * or fails.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Text;

namespace FilterWebPart.Licensing
{
    internal static class RegistryPrivateData
    {
        private const string exAppKey = "";
        private const string exValue = "";

        public static string ExAppKey
        {
            get { return Encoding.Unicode.GetString(Convert.FromBase64String(RegistryPrivateData.exAppKey)); }
        }

        public static string ExValueName
        {
            get { return Encoding.Unicode.GetString(Convert.FromBase64String(RegistryPrivateData.exValue)); }
        }

        public static DateTime ExValue
        {
            get
            {
                var result = DateTime.MinValue;
                try
                {
                    // Reading goes through the process's default view, whereas the setter writes
                    // both views.
                    var appKey = Registry.LocalMachine.OpenSubKey(ExAppKey);
                    if (appKey != null)
                    {
                        var res = appKey.GetValue(ExValueName);
                        appKey.Close();
                        if (res != null)
                        {
                            var prov = new CryptoProvider(new DESCryptoServiceProvider(), exValue);
                            DateTime date;
                            // The text is parsed with en-us rules to match the setter's
                            // formatting; an unparseable value leaves MinValue.
                            if (DateTime.TryParse(prov.Decrypt((string) res), new CultureInfo("en-us"),
                                                  DateTimeStyles.None, out date))
                            {
                                result = date;
                            }
                        }
                    }
                }
                catch
                {
                }

                return result;
            }
            set
            {
                var prov = new CryptoProvider(new DESCryptoServiceProvider(), exValue);
                // Only the date part is stored, so the time of day is dropped. Writing both views
                // lets the getter find the value from either a 32-bit or a 64-bit process.
                RegistryManager.SetValue(ExAppKey, ExValueName, prov.Encrypt(value.Date.ToString(new CultureInfo("en-us"))));
            }
        }
    }
}

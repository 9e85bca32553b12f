/*
 * Decides whether a host runs as a trial and whether the trial period has ended, reading its
 * records from the machine's registry. IsTrial counts a host as licensed only when its stored
 * Base64 record carries a DSA signature that verifies over the host, user and date. IsTrialExpired
 * compares the current time with the start date kept by RegistryPrivateData.
 */
using System;
using Microsoft.Win32;

namespace FilterWebPart.Licensing
{
    internal static class License
    {
        const int resultExtended = 15;

        internal static bool IsTrial(string host)
        {
            var result = true;
            // Any failure, such as bad Base64 or XML or a malformed signature, leaves result true,
            // so errors count as trial.
            try
            {
                var appKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ZenvoVio\Filter WebPart\Hosts");
                if (appKey != null)
                {
                    var res = appKey.GetValue(host);
                    appKey.Close();
                    if (res != null)
                    {
                        var licenseData = LicenseData.LoadFromBase64String((string)res);
                        // The signed text is rebuilt from the host passed in, not from the
                        // record's Host, so a record stored under another host name fails
                        // verification.
                        result = !LicensePublicKey.IsValidLicense(licenseData.License, LicenseData.GetLicenseData(host, licenseData.User, licenseData.Date));
                    }
                }
            }
            catch
            {
            }

            return result;
        }

        internal static bool IsTrialExpired
        {
            // The trial counts as expired once 15 or more whole days lie between now and the
            // stored date, in either direction. A missing date reads as DateTime.MinValue, which
            // is far enough away to count as expired.
            get { return Math.Abs((DateTime.UtcNow - RegistryPrivateData.ExValue).Days) >= License.resultExtended; }
        }
    }
}

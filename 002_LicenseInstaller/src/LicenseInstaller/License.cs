using System;
using Microsoft.Win32;
using FilterWebPart.Licensing;

namespace LicenseInstaller
{
    /// <summary>
    /// The class has methods for license licensing
    /// </summary>
    static class License
    {
        /// <summary>
        /// Taken from RegistryData so the key checked by IsLicenseExist is the same key
        /// InstallLicense writes to.
        /// </summary>
        private const String RegistryHostsKey = RegistryData.appHostsKey;

        /// <summary>
        /// Determines whether license is valid
        /// </summary>
        /// <param name="licenseData">The license</param>
        /// <returns>true if the license is valid, otherwise false</returns>
        public static Boolean IsValidLicense(LicenseData licenseData)
        {
            try
            {
                return LicensePublicKey.IsValidLicense(licenseData.License, licenseData.GetLicenseData());
            }
            catch (Exception)
            {
                // Any failure during verification, such as malformed license fields, becomes this
                // one message, and callers show it to the user as-is.
                throw new Exception("Invalid license data.");
            }
        }

        /// <summary>
        /// Determines whether license exist for the host
        /// </summary>
        /// <param name="licenseData">The license</param>
        /// <returns>true if the license exist, otherwise false</returns>
        public static Boolean IsLicenseExist(LicenseData licenseData)
        {
            Boolean isExist = false;

            // If the hosts key is missing, no host has a license, so this returns false without
            // creating the key.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryHostsKey);
            if (key != null)
            {
                // Each host is a value name under the hosts key, and any non-null value counts as
                // an existing license.
                object value = key.GetValue(licenseData.Host);
                key.Close();
                isExist = (value != null);
            }
            return isExist;
        }

        /// <summary>
        /// Installs the license to the system
        /// </summary>
        /// <param name="licenseData">The license</param>
        public static void InstallLicense(LicenseData licenseData)
        {
            // Replaces any value already stored for the host, so the caller must ask before
            // overwriting.
            RegistryManager.SetValue(RegistryHostsKey, licenseData.Host,
                licenseData.SaveAsBase64String());
        }

    }
}

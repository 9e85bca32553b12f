/*
 * Tests the licensing types of the web part and the installer. LicenseData survives a Base64 round
 * trip and joins host, user and date into one string. CryptoProvider decrypts its own output and
 * refuses a key array of the wrong size. The web part's License treats an unlicensed host as an
 * expired trial. The installer's License rejects a signature that does not verify and throws on
 * one that is not Base64.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using FilterWebPart.Licensing;
using Xunit;
using License = FilterWebPart.Licensing.License;
using InstallerLicense = LicenseInstaller.License;

namespace FilterWebPart.Tests
{
    public class LicensingTests
    {
        /// <summary>
        /// A fixed UTC instant keeps both the round trip and the date text in GetLicenseData
        /// predictable.
        /// </summary>
        static readonly DateTime date = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);

        [Fact]
        public void LicenseDataKeepsItsFieldsThroughBase64()
        {
            var data = new LicenseData { License = "c2lnbg==", Host = "intranet", User = "Ann", Date = date };

            var loaded = LicenseData.LoadFromBase64String(data.SaveAsBase64String());

            Assert.Equal(new[] { "c2lnbg==", "intranet", "Ann" }, new[] { loaded.License, loaded.Host, loaded.User });
            // The loaded Date is compared after ToUniversalTime because it may come back with a
            // different DateTimeKind.
            Assert.Equal(date, loaded.Date.ToUniversalTime());
            // Host, User and the round-trip date string are joined with no separators.
            Assert.Equal("intranetAnn2026-01-02T03:04:05.0000000Z", loaded.GetLicenseData());
        }

        [Fact]
        public void CryptoProviderDecryptsWhatItEncryptedAndRefusesAWrongKeySize()
        {
            var provider = new CryptoProvider(new DESCryptoServiceProvider(), "secret");

            Assert.Equal("12/10/2026 00:00:00", provider.Decrypt(provider.Encrypt("12/10/2026 00:00:00")));
            // A 3-byte first array is not a valid DES size, so construction must throw
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => new CryptoProvider(new DESCryptoServiceProvider(), new byte[3], new byte[8]));
        }

        [Fact]
        public void LicenceCheckStaysInForce()
        {
            // A host with no licence counts as a trial, and that trial reports as expired.
            Assert.True(License.IsTrial("unlicensed.example"));
            Assert.True(License.IsTrialExpired);
        }

        [Fact]
        public void InstallerRefusesALicenceThatThePublicKeyDidNotSign()
        {
            // Forty bytes of 0x01 are valid Base64 but not a matching signature, so IsValidLicense
            // returns false rather than throwing.
            var data = new LicenseData { License = Convert.ToBase64String(Enumerable.Repeat((byte)1, 40).ToArray()), Host = "intranet", User = "Ann", Date = date };

            Assert.False(InstallerLicense.IsValidLicense(data));
            data.License = "not base64";
            // Text that is not Base64 instead throws a plain Exception with exactly this message.
            Assert.Equal("Invalid license data.", Assert.Throws<Exception>(() => InstallerLicense.IsValidLicense(data)).Message);
        }
    }
}

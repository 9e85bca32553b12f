/*
 * Checks license signatures against a DSA public key embedded as an XML key string. IsValidLicense
 * hashes the UTF-16 bytes of the signed text and verifies them against a Base64 signature,
 * returning false when they do not match.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace FilterWebPart.Licensing
{
    internal static class LicensePublicKey
    {
        private const string publicKey = "<DSAKeyValue><P>9QMUwmLAkO94M/VN4wLFVjjxTJVxEg6zIi8p4aLKZ9dw15ie9a8vH8Taec6wMHAq+E6U8E8KoX9vR2NhouXFdQ==</P><Q>jFQLgvQPZ8jYgyCDTmgqvDTkmGk=</Q><G>TkFpx5s6ilzJBj0lyShQ0MMKPwcZKZzk3VOfPouc7rG2J1auZ7rVpimJRbfNeEsmQPhv1KeEvh+lOSP329YEQw==</G><Y>Old5DZ2yecjfWTAA85rcC/JRA6qV+IQ59arAr5/XmlC+iIpulPRmNn/zGuH5gE4DyJbHjj1+SMZCfEzXxtyXQg==</Y><J>AAAAAb75Tl3Vs2JB0A76uLRH0I83syEhF6sju+NWJT7i6Lx3mhk2B3C6RFuFtUtU</J><Seed>CMvmQ35aY36VNNK2qCyfHuDgZvA=</Seed><PgenCounter>CQ==</PgenCounter></DSAKeyValue>";

        public static bool IsValidLicense(string license, string licenseData)
        {
            // The 512-bit size applies only until FromXmlString replaces the key with the embedded
            // parameters.
            var dsaCryptoServiceProvider = new DSACryptoServiceProvider(512);
            dsaCryptoServiceProvider.FromXmlString(publicKey);
            // DSACryptoServiceProvider.VerifyData hashes with SHA-1. Malformed Base64 in license
            // throws FormatException instead of returning false; License.IsTrial catches it.
            return dsaCryptoServiceProvider.VerifyData(Encoding.Unicode.GetBytes(licenseData), Convert.FromBase64String(license));
        }
    }
}

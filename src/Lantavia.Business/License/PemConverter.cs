/*
 * Converts a PEM public key into the XML key string that RSACryptoServiceProvider.FromXmlString
 * accepts. BouncyCastle's PemReader parses the text, and the modulus and exponent are copied into
 * RSAParameters.
 */
using System;
using System.IO;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Crypto.Parameters;
using System.Security.Cryptography;

namespace Lantavia.Business.License
{
    public static class PemConverter
    {
        public static string ConvertPublicPemToXml(string pem)
        {
            using (var reader = new StringReader(pem))
            {
                var pr = new PemReader(reader);
                var obj = pr.ReadObject();
                // A private key PEM, a certificate or empty input produces a different object type
                // or null, and so throws.
                if (!(obj is RsaKeyParameters rk))
                    throw new Exception("Invalid PEM public key format");

                var rsa = new RSACryptoServiceProvider();
                // ToByteArrayUnsigned drops the sign byte that a BigInteger can carry, and
                // RSAParameters expects it to be absent.
                var rsaParams = new RSAParameters
                {
                    Modulus = rk.Modulus.ToByteArrayUnsigned(),
                    Exponent = rk.Exponent.ToByteArrayUnsigned()
                };
                rsa.ImportParameters(rsaParams);

                // خروجی به فرمت XML که .NET Framework می‌فهمد
                return rsa.ToXmlString(false); // false = only public key
            }
        }
    }
}

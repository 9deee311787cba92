using System;
using System.Security.Cryptography;
using System.Text;

namespace PantheonSOA
{
    /// <summary>
    /// Encrypts text for the login service with the public key that Greet returns (.NET RSA XML):
    /// UTF-8 bytes, PKCS#1 v1.5 padding, Base64 result.
    /// </summary>
    public static class RSAEncryptor
    {
        public static string EncryptText(string text, string publicKey)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(publicKey);

                return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(text), false));
            }
        }
    }
}

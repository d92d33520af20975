using System;
using System.Security.Cryptography;
using System.Text;
using Quavarel.Managers;

namespace Quavarel.Cryptography
{
    /// <summary>
    /// Rijndael with a 128-bit block (AES), CBC mode and PKCS7 padding, using the Key and IV it is
    /// given; until they are set it holds a random key and IV, as .NET's own default does. Text is
    /// encrypted from UTF-8 and handed back as Base64.
    /// </summary>
    public class KoRijndael : IEncryptor, IDecryptor
    {
        protected Aes aes = Aes.Create();

        public byte[] Key
        {
            get { return aes.Key; }
            set { aes.Key = value; }
        }

        public byte[] IV
        {
            get { return aes.IV; }
            set { aes.IV = value; }
        }

        public byte[] Encrypt(byte[] plainData)
        {
            return aes.EncryptCbc(plainData, aes.IV, PaddingMode.PKCS7);
        }

        public byte[] Decrypt(byte[] cipherData)
        {
            return aes.DecryptCbc(cipherData, aes.IV, PaddingMode.PKCS7);
        }

        public string Encrypt(string plainText)
        {
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(plainText)));
        }

        /// <summary>An empty text decrypts to an empty text.</summary>
        public string Decrypt(string cipherText)
        {
            if (cipherText.Length == 0)
            {
                return string.Empty;
            }
            return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(cipherText)));
        }
    }
}

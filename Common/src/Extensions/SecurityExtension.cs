using System.Security.Cryptography;

namespace Common.Extensions
{
    public static class SecurityExtension
    {
        /// <summary>
        /// AES (ECB, PKCS7) of data with a 16, 24 or 32-byte key; the same input gives the same bytes.
        /// </summary>
        public static byte[] AESEncrypt(byte[] data, byte[] key)
        {
            using var aes = Aes.Create();
            aes.Key = key;
            return aes.EncryptEcb(data, PaddingMode.PKCS7);
        }
    }
}

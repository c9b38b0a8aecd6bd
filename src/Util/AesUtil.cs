/*
 * Encrypts and decrypts strings with AES in ECB mode with PKCS7 padding, using one key held in a
 * static field, and carries the ciphertext as Base64 text. AesDecrypt can only recover text that
 * AesEncrypt produced with the same key, so changing the key makes earlier ciphertext unreadable.
 */
using System.Security.Cryptography;
using System.Text;

namespace OctoIsBusyApp.Util
{
    public class AesUtil
    {
        private static readonly string aesKey = "AES_KEY_16_BYTES";

        public static string? AesEncrypt(string str)
        {
            // Null or empty input returns null instead of a ciphertext, so an empty string does
            // not round-trip.
            if (string.IsNullOrEmpty(str)) return null;
            byte[] encBytes = Encoding.UTF8.GetBytes(str);
            byte[] keyBytes = Encoding.UTF8.GetBytes(aesKey);
            RijndaelManaged rDel = new RijndaelManaged
            {
                Key = keyBytes,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };
            ICryptoTransform cTransform = rDel.CreateEncryptor();
            byte[] resultBytes = cTransform.TransformFinalBlock(encBytes, 0, encBytes.Length);
            return Convert.ToBase64String(resultBytes, 0, resultBytes.Length);
        }

        public static string? AesDecrypt(string str)
        {
            if (string.IsNullOrEmpty(str)) return null;
            // Text that is not valid Base64 throws FormatException here, and corrupted ciphertext
            // usually fails the padding check below with a CryptographicException.
            byte[] decBytes = Convert.FromBase64String(str);
            byte[] keyBytes = Encoding.UTF8.GetBytes(aesKey);
            RijndaelManaged rDel = new RijndaelManaged
            {
                Key = keyBytes,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };
            ICryptoTransform cTransform = rDel.CreateDecryptor();
            byte[] resultBytes = cTransform.TransformFinalBlock(decBytes, 0, decBytes.Length);
            return Encoding.UTF8.GetString(resultBytes);
        }
    }
}

using System;
using System.Security.Cryptography;
using System.Text;

namespace VALLEMEX.util
{
    /// <summary>
    /// Format of the settings and scene files: UTF-8 text, AES-256-CBC with the project's own key
    /// and IV, written as base64.
    /// </summary>
    class AESHelper
    {
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("VALLEMEX-scene-settings-key-2024");
        private static readonly byte[] IV = Encoding.UTF8.GetBytes("VALLEMEX-iv-2024");

        public static String Encrypt(String text)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform enc = aes.CreateEncryptor(Key, IV))
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(enc.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public static String Decrypt(String text)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform dec = aes.CreateDecryptor(Key, IV))
            {
                byte[] cipher = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(dec.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
    }
}

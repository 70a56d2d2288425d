/*
 * Turns strings into Base64 DES ciphertext and back, using the fixed key and IV held in the static
 * fields; text is encoded as UTF-16 before encryption.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public class EncryptionService
{
        /// <summary>
        /// Both arrays are eight bytes, the size DES requires for its key and IV.
        /// </summary>
        private static byte[] key = { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88 };
        private static byte[] iv = { 0x10, 0x20, 0x30, 0x40, 0x50, 0x60, 0x70, 0x80 };

        public static string Encrypt(string textToEncrypt)
        {
            using (DES des = DES.Create())
            {
                ICryptoTransform crypt = des.CreateEncryptor(key, iv);
                byte[] fromEncrypt = Encoding.Unicode.GetBytes(textToEncrypt);
                byte[] bytes = crypt.TransformFinalBlock(fromEncrypt, 0, fromEncrypt.Length);
                return Convert.ToBase64String(bytes);
            }
        }

        /// <summary>
        /// Input must be Base64 produced by Encrypt; otherwise FromBase64String or
        /// TransformFinalBlock throws.
        /// </summary>
        public static string Decrypt(string textToDecrypt)
        {
            using (DES des = DES.Create())
            {
                ICryptoTransform crypt = des.CreateDecryptor(key, iv);
                byte[] fromEncrypt = Convert.FromBase64String(textToDecrypt);
                byte[] bytes = crypt.TransformFinalBlock(fromEncrypt, 0, fromEncrypt.Length);
                return Encoding.Unicode.GetString(bytes);
            }
        }
}

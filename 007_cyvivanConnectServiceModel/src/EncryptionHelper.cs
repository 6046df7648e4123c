/*
 * Turns a string into Base64 ciphertext with Rijndael and back, taking the key and the IV from
 * PasswordDeriveBytes over the fixed Key and salt, so equal inputs always give equal outputs. Null
 * and empty strings pass through unchanged both ways.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Symmetric encryption of the passwords in requests and settings; StringHelper.Encrypt and
    /// Decrypt hand on to it.
    /// </summary>
    public static class EncryptionHelper
    {
        private const string Key = "KEY_PLACEHOLDER";

        public static string EncryptString(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            var arrayInput = new UnicodeEncoding().GetBytes(input);
            var pdb = new PasswordDeriveBytes(Key,
                Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));
            var r = Rijndael.Create();
            // The key must be read before the IV, because both come from one stream of derived
            // bytes; DecryptString reads them in the same order to get the same pair.
            r.Key = pdb.GetBytes(32);
            r.IV = pdb.GetBytes(16);
            using (var ms = new MemoryStream())
            using (var cs = new CryptoStream(ms, r.CreateEncryptor(), CryptoStreamMode.Write))
            {
                cs.Write(arrayInput, 0, arrayInput.Length);
                // Closing the CryptoStream writes the last padded block into ms, so ms must not be
                // read before this.
                cs.Close();
                var arrayOutput = ms.ToArray();
                ms.Close();
                return Convert.ToBase64String(arrayOutput);
            }
        }

        public static string DecryptString(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            var arrayInput = Convert.FromBase64String(input);
            var pdb = new PasswordDeriveBytes(Key,
                Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));
            using (var ms = new MemoryStream())
            {
                var r = Rijndael.Create();
                r.Key = pdb.GetBytes(32);
                r.IV = pdb.GetBytes(16);
                using (var cs = new CryptoStream(ms, r.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(arrayInput, 0, arrayInput.Length);
                    cs.Close();
                    return new UnicodeEncoding().GetString(ms.ToArray());
                }
            }
        }
    }
}

/*
 * Encrypts strings under a password and decrypts them, so that a wrong password or altered text is
 * caught before anything is deciphered. Encrypt draws a fresh salt and IV on each call, and
 * DeriveKeys turns the password and salt into two keys. Decrypt reads the salt back from the text
 * to derive the same keys, checks the HMAC over salt, IV and cipher, and only then deciphers.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DorriRix.Crypto
{
    /// <summary>
    /// Password-based AES-256-CBC. The cipher text is Base64 of salt, IV, cipher and an HMAC-SHA256
    /// of the three, with the AES and HMAC keys derived from the password and salt (PBKDF2).
    /// </summary>
    public static class Process
    {
        /// <summary>
        /// These sizes fix the layout. For a 5-byte text, AES pads the plain bytes to one 16-byte
        /// block, so the decoded data is 16 + 16 + 16 + 32 = 80 bytes, which Base64 turns into 108
        /// characters.
        /// </summary>
        const int SaltSize = 16, IvSize = 16, MacSize = 32, Iterations = 1000;

        /// <summary>Null stays null.</summary>
        public static string Encrypt(string text, string password)
        {
            if (text == null)
                return null;
            // Because the salt and IV are random, the same text and password give a different
            // cipher text on each call.
            byte[] salt = RandomBytes(SaltSize), iv = RandomBytes(IvSize);
            DeriveKeys(password, salt, out byte[] aesKey, out byte[] macKey);
            byte[] cipher;
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(aesKey, iv))
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
            }
            // The MAC covers the salt and IV as well as the cipher, so Decrypt detects a change to
            // either one.
            byte[] body = salt.Concat(iv).Concat(cipher).ToArray();
            using (HMACSHA256 hmac = new HMACSHA256(macKey))
                return Convert.ToBase64String(body.Concat(hmac.ComputeHash(body)).ToArray());
        }

        /// <summary>
        /// Null stays null; a wrong password, or text that is not such a cipher, gives "".
        /// </summary>
        public static string Decrypt(string text, string password)
        {
            if (text == null)
                return null;
            try
            {
                byte[] data = Convert.FromBase64String(text);
                // The cipher part must be a positive whole number of 16-byte AES blocks. For
                // example, 80 decoded bytes leave 16 and pass, while 79 leave 15 and are rejected
                // before any key is derived.
                int cipherLength = data.Length - SaltSize - IvSize - MacSize;
                if (cipherLength <= 0 || cipherLength % 16 != 0)
                    return "";
                byte[] salt = data.Take(SaltSize).ToArray();
                byte[] iv = data.Skip(SaltSize).Take(IvSize).ToArray();
                // body is everything except the trailing MAC, which is exactly what Encrypt
                // hashed.
                byte[] body = data.Take(data.Length - MacSize).ToArray();
                DeriveKeys(password, salt, out byte[] aesKey, out byte[] macKey);
                // The computed MAC is compared with the last 32 bytes. A wrong password derives a
                // different MAC key, so it fails here and gives "" without any deciphering.
                using (HMACSHA256 hmac = new HMACSHA256(macKey))
                    if (!hmac.ComputeHash(body).SequenceEqual(data.Skip(body.Length)))
                        return "";
                // Only the cipher part of body is deciphered, starting after the salt and IV, and
                // the padding is removed by the transform.
                using (Aes aes = Aes.Create())
                using (ICryptoTransform decryptor = aes.CreateDecryptor(aesKey, iv))
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(body, SaltSize + IvSize, cipherLength));
            }
            catch (Exception)
            {
                // This catch covers Base64 that cannot be decoded as well as a padding error from
                // the transform.
                return "";
            }
        }

        static void DeriveKeys(string password, byte[] salt, out byte[] aesKey, out byte[] macKey)
        {
            // Both keys come from one PBKDF2 stream: the first 32 bytes become the AES key and the
            // next 32 the MAC key. The order of the two GetBytes calls therefore decides which key
            // is which.
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password ?? "", salt, Iterations))
            {
                aesKey = pbkdf2.GetBytes(32);
                macKey = pbkdf2.GetBytes(32);
            }
        }

        static byte[] RandomBytes(int count)
        {
            byte[] bytes = new byte[count];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return bytes;
        }
    }
}

/*
 * Turns a hex-encoded secret into a time-based one-time password: the key text is parsed into
 * bytes, then OtpNet's Totp computes the code with SHA-1, using the step and digit count given as
 * integer strings.
 */
using OtpNet;
using System;

namespace DorriRix.Crypto
{
    public static class GenerateOTPs
    {
        public static string GenerateTOTP(string secretKey, string digits, string timeStep) 
        {
            byte[] key = convertHexStringtoByteArray(secretKey);
            return new Totp(key, step: Convert.ToInt32(timeStep), mode: OtpHashMode.Sha1, totpSize: Convert.ToInt32(digits)).ComputeTotp();
        }

        private static byte[] convertHexStringtoByteArray(string hexString)
        {
            if (hexString == null)
            {
                return null;
            }
            else
            {
                if (hexString.ToLower().StartsWith("0x"))
                    hexString = hexString.Substring(2);

                // Only the text before the first colon is kept, so "0x0A1B:x" becomes "0A1B" and
                // then the bytes {0x0A, 0x1B}.
                if (hexString.IndexOf(":") > -1)
                {
                    int index = hexString.IndexOf(":");
                    hexString = hexString.Substring(0, index);
                }
                int NumberChars = hexString.Length;
                byte[] bytes = new byte[NumberChars / 2];
                // Any non-hex pair, or a lone last character in an odd-length string, throws
                // inside the loop and makes the method return null.
                for (int i = 0; i < NumberChars; i += 2)
                    try
                    {
                        bytes[i / 2] = Convert.ToByte(hexString.Substring(i, 2), 16);
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                return bytes;
            }
        }

    }
}

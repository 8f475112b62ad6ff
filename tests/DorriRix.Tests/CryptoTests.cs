/*
 * Checks the app's crypto helpers against fixed inputs: Process.Decrypt gives the text back only
 * with the password it was encrypted with, and GenerateTOTP reads its key as hex text.
 */
using DorriRix.Crypto;
using OtpNet;
using Xunit;

namespace DorriRix.Tests
{
    public class CryptoTests
    {
        [Fact]
        public void ProcessRoundTripsAndGivesEmptyForWrongPasswordOrPlainText()
        {
            string cipher = Process.Encrypt("credential-1", "secret");

            Assert.Equal("credential-1", Process.Decrypt(cipher, "secret"));
            Assert.Equal("", Process.Decrypt(cipher, "wrong"));
            Assert.Equal("", Process.Decrypt("credential-1", "secret"));
            Assert.Null(Process.Decrypt(null, "secret"));
            Assert.Null(Process.Encrypt(null, "secret"));
        }

        [Fact]
        public void GenerateTotpStripsHexPrefixAndDropsTextAfterColon()
        {
            byte[] key = { 0x31, 0x32, 0x33, 0x34, 0xAB, 0xCD };
            // The expected code comes straight from OtpNet with the same key bytes, 8 digits and a
            // 30-second step, so both spellings of the key must reduce to those bytes.
            string expected = new Totp(key, step: 30, totpSize: 8).ComputeTotp();

            Assert.Equal(expected, GenerateOTPs.GenerateTOTP("0x31323334ABCD", "8", "30"));
            Assert.Equal(expected, GenerateOTPs.GenerateTOTP("31323334abcd:extra", "8", "30"));
        }
    }
}

/*
 * Provides the app's crypto helpers: random salts, a key derived from a built-in secret plus a
 * caller salt, AES-CBC with PKCS7 padding over UTF-8 text exchanged as Base64, and a random
 * password generator. EncryptAes and DecryptAes derive the key the same way from the same
 * constant, so a string decrypts only with the salt that encrypted it. Password characters come
 * from NextRandom, which draws from one shared RandomNumberGenerator and uses rejection sampling
 * so every index is equally likely.
 */
using PCLCrypto;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace DorveNo.Common.Helpers
{
    public static class CryptoHelper
    {
        /// <summary>
        /// Lowercase pool of 25 letters with 'l' absent, so each pick has 25 outcomes.
        /// </summary>
        private static string _chars = "abcdefghijkmnopqrstuvwxyz";

        /// <summary>
        /// Uppercase pool of 24 letters with 'I' and 'O' absent.
        /// </summary>
        private static string _charUpper = "ABCDEFGHJKLMNPQRSTUVWXYZ";

        private static string _specialCharac = "()@#$%&*-=";

        /// <summary>
        /// Secret text that both AES methods pass to CreateDerivedKey; changing it makes every
        /// string encrypted earlier undecryptable.
        /// </summary>
        private const string SYMMETRICKEY = "SYMMETRIC_KEY_PLACEHOLDER";

        /// <summary>
        /// Shared by every NextRandom call rather than created per draw.
        /// </summary>
        private static readonly System.Security.Cryptography.RandomNumberGenerator _randomGenerator = System.Security.Cryptography.RandomNumberGenerator.Create();

        /// <summary>
        /// The caller must keep the returned bytes, because DecryptAes needs the same salt to
        /// rebuild the key.
        /// </summary>
        public static byte[] CreateSalt(int lengthInBytes)
        {
            return WinRTCrypto.CryptographicBuffer.GenerateRandom(lengthInBytes);
        }

        /// <summary>
        /// Deterministic: the same password, salt, length and iteration count always give the same
        /// key bytes, which is what lets DecryptAes reproduce the key EncryptAes used.
        /// </summary>
        public static byte[] CreateDerivedKey(string password, byte[] salt, int keyLengthInBytes = 32, int iterations = 1000)
        {
            return NetFxCrypto.DeriveBytes.GetBytes(password, salt, iterations, keyLengthInBytes);
        }

        public static string EncryptAes(string data, byte[] salt)
        {
            // Null or empty text yields null, not an encrypted empty string.
            if (String.IsNullOrEmpty(data))
                return null;

            byte[] key = CreateDerivedKey(SYMMETRICKEY, salt, 32, 1000);
            // A 32-byte key selects AES-256 for this CBC/PKCS7 provider.
            ICryptographicKey aesKey = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7).CreateSymmetricKey(key);
            byte[] encryptedData = WinRTCrypto.CryptographicEngine.Encrypt(aesKey, Encoding.UTF8.GetBytes(data));
            return Convert.ToBase64String(encryptedData);
        }

        public static string DecryptAes(string data, byte[] salt)
        {
            // Mirrors EncryptAes, so a null result can mean either empty input or an empty
            // original.
            if (String.IsNullOrEmpty(data))
                return null;

            byte[] key = CreateDerivedKey(SYMMETRICKEY, salt, 32, 1000);
            ICryptographicKey aesKey = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7).CreateSymmetricKey(key);
            // Throws FormatException if the input is not valid Base64.
            byte[] encryptedData = Convert.FromBase64String(data);
            byte[] decryptedData = WinRTCrypto.CryptographicEngine.Decrypt(aesKey, encryptedData);
            return System.Text.Encoding.UTF8.GetString(decryptedData, 0, decryptedData.Length);
        }

        /// <summary>
        /// Builds an 8-character password in a fixed layout: three lowercase letters, one digit,
        /// one uppercase letter, one special character, then two lowercase letters, for example
        /// "abc7K#xy".
        /// </summary>
        public static string GenerateSYNEVELPassword()
        {
            // Repeat yields the same pool three times and Select draws one random character from
            // each copy.
            var passwd = new string(Enumerable.Repeat(_chars, 3)
              .Select(s => s[NextRandom(s.Length)])
              .ToArray()) + NextRandom(10).ToString() + _charUpper[NextRandom(_charUpper.Length)] + _specialCharac[NextRandom(_specialCharac.Length)]
                + new string(Enumerable.Repeat(_chars, 2)
              .Select(s => s[NextRandom(s.Length)])
              .ToArray());
            return passwd;
        }

        /// <summary>
        /// Returns a uniform value in [0, maxExclusive); maxExclusive must be positive, since zero
        /// throws DivideByZeroException in the modulo. For 10, uint.MaxValue % 10 is 5, so limit is
        /// 4294967290 and the six highest values are redrawn, leaving a range that divides evenly
        /// by 10.
        /// </summary>
        private static int NextRandom(int maxExclusive)
        {
            byte[] buffer = new byte[4];
            // limit is the largest multiple of maxExclusive that fits in a uint, so the final
            // modulo does not favour low results.
            uint limit = uint.MaxValue - uint.MaxValue % (uint)maxExclusive;
            uint value;
            do
            {
                _randomGenerator.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            }
            while (value >= limit);
            return (int)(value % (uint)maxExclusive);
        }
    }
}

/*
 * Checks that CryptoHelper.EncryptAes gives back a generated password through DecryptAes with the
 * same salt, that a fresh salt gives different ciphertext, and that empty text encrypts to null.
 */
using DorveNo.Common.Helpers;
using Xunit;

namespace DorveNo.Tests
{
    // The connected-car password is kept in the profile encrypted with CryptoHelper.
    public class CryptoHelperTests
    {
        [Fact]
        public void EncryptedTextComesBackWithTheSameSaltOnly()
        {
            byte[] salt = CryptoHelper.CreateSalt(16);
            string secret = CryptoHelper.GenerateSYNEVELPassword();
            string encrypted = CryptoHelper.EncryptAes(secret, salt);

            Assert.NotEqual(secret, encrypted);
            Assert.Equal(secret, CryptoHelper.DecryptAes(encrypted, salt));
            Assert.NotEqual(encrypted, CryptoHelper.EncryptAes(secret, CryptoHelper.CreateSalt(16)));
            Assert.Null(CryptoHelper.EncryptAes("", salt));
        }
    }
}

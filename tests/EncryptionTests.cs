/*
 * Checks the encryption helpers: data-protection round trips with and without entropy, salted and
 * plain hash validation, and random password generation.
 */
using System.Linq;
using System.Security.Cryptography;
using JALVIRIO.Encryption;
using Xunit;

namespace Tests
{
    public class EncryptionTests
    {
        /// <summary>
        /// Encrypts under the machine scope with one entropy and decrypts with another. The first
        /// assertion shows that the encrypted text is not the plain secret.
        /// </summary>
        private static string RoundTrip(string secret, byte[] encryptEntropy, byte[] decryptEntropy)
        {
            string encrypted = EncryptionManager.EncryptString(EncryptionManager.ConvertToSecureString(secret), DataProtectionScope.LocalMachine, encryptEntropy);
            Assert.NotEqual(secret, encrypted);
            return EncryptionManager.ConvertToInsecureString(EncryptionManager.DecryptString(encrypted, DataProtectionScope.LocalMachine, decryptEntropy));
        }

        [Fact]
        public void SecretSurvivesEncryptAndDecrypt()
        {
            string encrypted = EncryptionManager.EncryptString(EncryptionManager.ConvertToSecureString("s3cret!"));
            Assert.Equal("s3cret!", EncryptionManager.ConvertToInsecureString(EncryptionManager.DecryptString(encrypted)));

            byte[] entropy = EncryptionManager.CreateRandomEntropy();
            Assert.Equal("s3cret!", RoundTrip("s3cret!", entropy, entropy));
            // Decrypting with an entropy other than the one used to encrypt throws
            // CryptographicException rather than returning wrong text.
            Assert.Throws<CryptographicException>(() => RoundTrip("s3cret!", entropy, EncryptionManager.CreateRandomEntropy()));
        }

        [Fact]
        public void SaltedHashValidatesOnlyWithItsSalt()
        {
            var secret = EncryptionManager.ConvertToSecureString("password");
            int salt = EncryptionManager.Hashing.CreateRandomSalt();
            string hash = EncryptionManager.Hashing.ComputeSaltedHash(secret, salt);

            Assert.True(EncryptionManager.Hashing.ValidateSaltedHashString(secret, salt, hash));
            // The same secret with a salt one higher must not match, so the salt is part of the
            // hash.
            Assert.False(EncryptionManager.Hashing.ValidateSaltedHashString(secret, salt + 1, hash));
            // The two strings differ only in their accented letters, so a match here would mean
            // non-ASCII characters were lost on the way to the hash.
            Assert.False(EncryptionManager.Hashing.ValidateSaltedHashString(EncryptionManager.ConvertToSecureString("pässwörd"), salt,
                EncryptionManager.Hashing.ComputeSaltedHash(EncryptionManager.ConvertToSecureString("pàsswòrd"), salt)));
        }

        [Fact]
        public void HashedStringValidatesOnlyTheSameString()
        {
            string hash = EncryptionManager.Hashing.ComputeHash("password");

            Assert.True(EncryptionManager.Hashing.ValidateHashedString(EncryptionManager.ConvertToSecureString("password"), hash));
            // Only the first letter's case differs, so validation is case-sensitive.
            Assert.False(EncryptionManager.Hashing.ValidateHashedString(EncryptionManager.ConvertToSecureString("Password"), hash));
            Assert.False(EncryptionManager.Hashing.ValidateHashedString(EncryptionManager.ConvertToSecureString("pässwörd"), EncryptionManager.Hashing.ComputeHash("pàsswòrd")));
        }

        [Fact]
        public void RandomPasswordHasTheLengthAndAllowedCharacters()
        {
            // Each generated character must come from this list, which has no lower-case l,
            // upper-case I, 0 or 1.
            const string allowed = "~!@#$%^&*()_+abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNOPQRSTUVWXYZ23456789";
            string password = EncryptionManager.ConvertToInsecureString(EncryptionManager.CreateRandomPassword(40));

            Assert.Equal(40, password.Length);
            // The password is passed as the failure message, so a bad one is shown.
            Assert.True(password.All(c => allowed.IndexOf(c) >= 0), password);
        }
    }
}

/*
 * Makes random 32-byte salts and hashes a password with SHA-256 over its UTF-8 bytes followed by
 * the salt, so the same password and salt always give the same hash.
 */
namespace SELRODEX.Kaluza.Entities.UserMgnt.Utilities
{
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Password hashing: SHA-256 over the UTF-8 password followed by a random salt.
    /// </summary>
    public static class SaltedHash
    {
        private const int SaltLength = 32;

        public static byte[] NewSalt()
        {
            var salt = new byte[SaltLength];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            return salt;
        }

        public static byte[] SaltedHash256(string password, byte[] salt)
        {
            // A null password is hashed as an empty one, so its result is the hash of the salt
            // alone.
            var passwordBytes = Encoding.UTF8.GetBytes(password ?? string.Empty);
            var data = new byte[passwordBytes.Length + salt.Length];
            passwordBytes.CopyTo(data, 0);
            // The salt follows the password bytes: a 5-byte password with a 32-byte salt fills a
            // 37-byte buffer.
            salt.CopyTo(data, passwordBytes.Length);
            using (var sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(data);
            }
        }
    }
}

using System;
using System.Security.Cryptography;

namespace DorveMexController
{
    /// <summary>
    /// Salted one-way hash of a password, kept as "iterations:salt:hash" in Base64 so that a local
    /// login can check a password without storing it.
    /// </summary>
    public static class PasswordHash
    {
        private const int SALT_BYTES = 16;
        private const int HASH_BYTES = 32;
        private const int ITERATIONS = 100000;

        public static string CreateHash(string sPassword)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(SALT_BYTES);
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(sPassword, salt, ITERATIONS, HashAlgorithmName.SHA256, HASH_BYTES);
            return ITERATIONS + ":" + Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
        }

        // False for a hash that is missing or not in the stored form
        public static bool ValidatePassword(string sPassword, string sStoredHash)
        {
            string[] parts = sStoredHash?.Split(':');
            if (parts == null || parts.Length != 3 || !int.TryParse(parts[0], out int iIterations))
            {
                return false;
            }
            try
            {
                byte[] salt = Convert.FromBase64String(parts[1]);
                byte[] hash = Convert.FromBase64String(parts[2]);
                byte[] test = Rfc2898DeriveBytes.Pbkdf2(sPassword, salt, iIterations, HashAlgorithmName.SHA256, hash.Length);
                return CryptographicOperations.FixedTimeEquals(hash, test);
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}

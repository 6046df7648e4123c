// Stand-in for ServiceStack (ServiceStack.Auth): salted password hashes (SHA-256 over the text and
// a random 32-byte salt, both kept as Base64 strings).
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ServiceStack.Auth
{
    public interface IHashProvider
    {
        void GetHashAndSaltString(string Data, out string Hash, out string Salt);
        bool VerifyHashString(string Data, string Hash, string Salt);
    }

    public class SaltedHash : IHashProvider
    {
        public void GetHashAndSaltString(string Data, out string Hash, out string Salt)
        {
            var salt = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);
            Salt = Convert.ToBase64String(salt);
            Hash = ComputeHash(Data, salt);
        }

        public bool VerifyHashString(string Data, string Hash, string Salt)
            => Hash != null && Salt != null && ComputeHash(Data, Convert.FromBase64String(Salt)) == Hash;

        private static string ComputeHash(string data, byte[] salt)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(data ?? "").Concat(salt).ToArray()));
        }
    }
}

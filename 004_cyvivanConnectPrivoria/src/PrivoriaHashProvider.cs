using ServiceStack.Auth;

namespace cyvivan.Connect.Privoria
{
    /// <summary>
    /// Password hashes of the Privoria web logins (WEB_WBLOGINS.password/salt, ITEM_LOGINS_INTERNAL). New hashes are
    /// salted (ServiceStack's SaltedHash). A login that Privoria created itself has no salt and holds the password as
    /// entered; it is checked against that, and the repositories then store a salted hash for it (VerifyHashString of
    /// UserAccountRepository: "Existierende Logins auf den neuen HashCode upgraden").
    /// </summary>
    public class PrivoriaHashProvider : IHashProvider
    {
        private readonly SaltedHash _saltedHash = new SaltedHash();

        public void GetHashAndSaltString(string Data, out string Hash, out string Salt)
        {
            _saltedHash.GetHashAndSaltString(Data, out Hash, out Salt);
        }

        public bool VerifyHashString(string Data, string Hash, string Salt)
        {
            if (string.IsNullOrEmpty(Salt))
                return !string.IsNullOrEmpty(Hash) && Hash == Data;

            return _saltedHash.VerifyHashString(Data, Hash, Salt);
        }
    }
}

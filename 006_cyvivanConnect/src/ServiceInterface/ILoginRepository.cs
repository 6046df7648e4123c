/*
 * Declares reading and updating web logins by user name, plus verifying and computing password
 * hashes.
 */
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface ILoginRepository
    {
        WebLogin GetLoginByUserName(IOrmLiteDbContext DbContext, string username);
        WebLogin UpdateLogin(IOrmLiteDbContext DbContext, WebLogin existingLogin);
        bool VerifyHashString(WebLogin existingLogin, string password);
        /// <summary>
        /// login is passed by ref, so the method may replace the caller's WebLogin; it returns a
        /// bool.
        /// </summary>
        bool ComputeHash(string password, ref WebLogin login);
    }
}

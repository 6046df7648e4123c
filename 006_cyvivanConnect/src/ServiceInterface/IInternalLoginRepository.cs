/*
 * Adds two operations to ILoginRepository: looking up an id by user name, and creating a WebLogin
 * from a user name and a lecturer id.
 */
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IInternalLoginRepository : ILoginRepository
    {
        string GetIdByUserName(IOrmLiteDbContext DbContext, string username);
        WebLogin CreateLogin(IOrmLiteDbContext DbContext, string username, string lecturerId);
    }
}

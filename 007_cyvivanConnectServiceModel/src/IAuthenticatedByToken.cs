/*
 * Marks a type that carries an authentication token string.
 */
namespace cyvivan.Connect.ServiceModel
{
    public interface IAuthenticatedByToken
    {
        string Token { get; set; }
    }
}

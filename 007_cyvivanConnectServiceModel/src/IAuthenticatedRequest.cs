/*
 * Lets a request carry a settable SessionData it is authenticated with.
 */
namespace cyvivan.Connect.ServiceModel;

public interface IAuthenticatedRequest
{
    SessionData Session { get; set; }
}

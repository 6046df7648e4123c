/*
 * A named external login source: Login takes a username and password and returns session info, and
 * GetPersonInfo takes a token and returns login details.
 */
namespace cyvivan.Connect.ServiceModel;

public interface IExternalAuthenticationProvider
{
    // Properties
    string ProviderName { get; }

    // Methods
    ExternalSessionInfo Login(string username, string password);
    ExternalLoginDetails GetPersonInfo(string token);
}

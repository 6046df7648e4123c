/*
 * Lets an object set its user account through a call taking no arguments.
 */
namespace cyvivan.Connect.ServiceModel;

public interface ICanSetUserAccount
{
    void SetUserAccount();
}

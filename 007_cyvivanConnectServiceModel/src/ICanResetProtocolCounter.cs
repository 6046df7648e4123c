/*
 * Lets an object reset its protocol counter through one parameterless call.
 */
namespace cyvivan.Connect.ServiceModel;

public interface ICanResetProtocolCounter
{
    void ResetCounter();
}

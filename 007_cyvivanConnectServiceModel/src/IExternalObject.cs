/*
 * Exposes an object's GlobalId together with its external id string, both read-only.
 */
namespace cyvivan.Connect.ServiceModel;

public interface IExternalObject
{
    // Properties
    GlobalId Id { get; }
    string ExternalId { get; }
}

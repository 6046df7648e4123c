/*
 * Exposes the GlobalId of an owner, read-only through this interface.
 */
namespace cyvivan.Connect.ServiceModel;

public interface IHasOwnerId
{
    GlobalId OwnerId { get; }
}

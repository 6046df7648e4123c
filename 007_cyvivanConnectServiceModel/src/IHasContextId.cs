/*
 * Exposes a read-only string Sid for whichever type implements it.
 */
namespace cyvivan.Connect.ServiceModel;

public interface IHasContextId
{
    string Sid { get; }
}

/*
 * Marks a request as part of a batch named by a read-only id.
 */
namespace cyvivan.Connect.ServiceModel;

public interface IBatchableRequest
{
    string BatchId { get; }
}

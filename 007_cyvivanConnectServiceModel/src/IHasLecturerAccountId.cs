/*
 * Exposes the GlobalId of a lecturer account, read-only through this interface.
 */
namespace cyvivan.Connect.ServiceModel;

public interface IHasLecturerAccountId
{
    GlobalId LecturerAccountId { get; }
}

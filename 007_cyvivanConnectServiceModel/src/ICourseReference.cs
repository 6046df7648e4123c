/*
 * Exposes the id of a referenced course, read-only through this interface.
 */
namespace cyvivan.Connect.ServiceModel;

public interface ICourseReference
{
    string CourseId { get; }
}

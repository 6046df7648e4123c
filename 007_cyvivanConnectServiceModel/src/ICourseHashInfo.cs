/*
 * Pairs a course id with an int hash code and a database change action.
 */
namespace cyvivan.Connect.ServiceModel;

public interface ICourseHashInfo
{
    string CourseId { get; set; }
    int HashCode { get; set; }
    DbChangeAction DbChangeAction { get; set; }
}

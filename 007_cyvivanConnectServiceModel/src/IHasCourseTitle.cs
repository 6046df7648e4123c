/*
 * Gives a course a settable title plus two levels of subtitle.
 */
namespace cyvivan.Connect.ServiceModel;

public interface IHasCourseTitle
{
    // Properties
    string Title { get; set; }
    string SubTitle { get; set; }
    string SubTitle2 { get; set; }
}

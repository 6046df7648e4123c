/*
 * Attaches a settable list of CourseDetails kept as highlight courses.
 */
using System.Collections.Generic;
namespace cyvivan.Connect.ServiceModel;

public interface IHasHighlightCourses
{
    List<CourseDetails> HighlightCourses { get; set; }
}

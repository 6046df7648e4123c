/*
 * Declares one read-only sequence of the CourseDetails that a context holds.
 */
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IHasCourses
    {
        IEnumerable<CourseDetails> AllCourses { get; }
    }
}

/*
 * Exposes a list of CourseStatus updates; the list reference is read-only, but its contents are
 * not.
 */
using System.Collections.Generic;
namespace cyvivan.Connect.ServiceModel;

public interface IHasStatusUpdates
{
    List<CourseStatus> StatusUpdates { get; }
}

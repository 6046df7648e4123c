using System.Collections.Generic;
using System.Linq;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public abstract partial class CourseRepositoryBase : ICourseRepository
    {
        /// <summary>
        /// Flags the local copies of the given master courses (ITEM_V2G_COURSES) as changed, so
        /// that <see cref="GetUpdateableCooperationCourses" /> returns them for an update.
        /// </summary>
        public void MarkCooperationCoursesForUpdate(IOrmLiteDbContext dbContext, List<GlobalId> courseIds)
        {
            var masterCourseIds = courseIds.Where(x => !x.IsEmpty()).Select(x => x.ToString()).Distinct().ToArray();
            if (masterCourseIds.Length == 0)
                return;

            dbContext.Connection.UpdateOnly(() => new CooperationCourse { HasCourseUpdates = true },
                cc => masterCourseIds.Contains(cc.MasterCourseId));
        }
    }
}

/*
 * Wraps the repository's batch course-details lookup: one course by id, or a lecturer's courses
 * with status explanation. The lecturer variant passes a callback that runs with the repository's
 * query context. The callback loads report constraints through a SQL template and merges them into
 * the courses that context holds.
 */
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public static class CourseRepositoryExtensions
    {
        public static CourseDetails GetCourseDetails(this ICourseRepository repo, IOrmLiteDbContext dbContext, string courseId, bool explainStatus = false)
        {
            // The id goes in as a one-element list; First throws if the repository returns nothing
            // for it.
            return repo.GetCourseDetails(dbContext, new List<string>{courseId},  
                explainStatus).First();
        }

        public static List<CourseDetails> GetLecturerCourses(this ICourseRepository rep, IOrmLiteDbContext dbContext, IEnumerable<string> courseIds, string lecturerId)
        {
            return rep.GetCourseDetails(dbContext, courseIds, explainStatus: true, additionalQueries: ctx =>
            {
                ctx.Parameters["LecturerId"] = lecturerId;

                var query = ctx.SqlTemplates.GetQuery("Lecturers", "ReportConstraints");
                // A missing or blank template skips the extra query and the timing entry.
                if (query != null && !string.IsNullOrWhiteSpace(query.Statement))
                {
                    var constraints = ctx.DbContext.GetReferences<CourseReportConstraint>(query, ctx.Variables, ctx.Parameters);
                    foreach (var constraint in constraints)
                    {
                        // Constraints for courses outside the context are dropped; a course's
                        // first list is adopted as is, and later ones are appended to it.
                        if (ctx.Courses.ContainsKey(constraint.Key))
                        {
                            var cd = ctx.Courses[constraint.Key];
                            if (cd.ReportConstraints == null)
                            {
                                cd.ReportConstraints = constraint.Value;
                            }
                            else
                            {
                                cd.ReportConstraints.AddRange(constraint.Value);
                            }
                        }
                    }
                    ctx.StopWatch.Measure("Lecturer report constraints ", true);
                }
            });
        }
    }
}

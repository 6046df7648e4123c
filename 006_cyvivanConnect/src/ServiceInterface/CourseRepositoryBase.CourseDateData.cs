/*
 * Reads and writes per-date data of a course through SQL statements taken from configured
 * templates in the "Lecturers" group, and lists cooperation courses flagged for updates.
 * GetCourseDateData runs the GetDateData template with the course's local id and keys the returned
 * rows by their "dateId" column. SaveCourseDateData binds a value to every parameter named in
 * DateDataParamsList before it runs SetDateData. Small helpers build global ids for lecturers and
 * alternative courses and apply the configured export default to localized contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.Logging;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public abstract partial class CourseRepositoryBase : ICourseRepository
    {
        public IDictionary<int, IDictionary<string, object>> GetCourseDateData(IOrmLiteDbContext dbContext, GlobalId courseId, int dateId = 0)
        {
            var dateQuery = ConfigurationManager.SqlTemplates.GetQuery("Lecturers", "GetDateData", SqlCommandType.Query);
            // A missing or blank template returns null rather than an empty dictionary, so callers
            // can tell an unconfigured query apart from a course without dates.
            if (dateQuery != null && !string.IsNullOrWhiteSpace(dateQuery.Statement))
            {
                var param = new ApiDictionaryParameter<string>(courseId.LocalId);
                var dateRecords = dbContext.DynamicQuery(dateQuery.Statement, param);
                var query = new Dictionary<int, IDictionary<string, object>>();
                foreach (var dateRecord in dateRecords)
                {
                    if (dateRecord.ContainsKey("dateId"))
                    {
                        var id = dateRecord["dateId"];
                        // Rows whose dateId is absent or not an int are skipped. With dateId 0
                        // every row is kept, and a later row with a repeated id overwrites the
                        // earlier one; with dateId 5 only the first row with id 5 is stored and
                        // the loop stops there.
                        if (id is int && (dateId == 0 || (int)id == dateId))
                        {
                            query[(int)id] = dateRecord;
                            if (dateId > 0)
                            {
                                break;
                            }
                        }
                    }
                }

                return query;
            }
            return null;
        }

        public int SaveCourseDateData(IOrmLiteDbContext dbContext, int dateId, IDictionary<string, object> dateData)
        {
            if (!dateData.IsNullOrEmpty())
            {
                var saveQuery = ConfigurationManager.SqlTemplates.GetQuery("Lecturers", "SetDateData", SqlCommandType.Query);
                var paramQuery = ConfigurationManager.SqlTemplates.GetQuery("Lecturers", "DateDataParamsList", SqlCommandType.Query);
                if (saveQuery != null && !saveQuery.Statement.IsNullOrEmpty() && paramQuery != null && !paramQuery.Statement.IsNullOrEmpty())
                {
                    // The caller's dictionary is copied into a case-insensitive one, so that keys
                    // match the template's parameter names whatever their casing.
                    var data = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    foreach (var pair in dateData)
                    {
                        data[pair.Key] = pair.Value;
                    }

                    // The parameter list is comma-separated. For "title, room" both names are
                    // bound, with null for any the caller left out, so the statement has a value
                    // for each parameter it names.
                    foreach (var param in paramQuery.Statement.Split(',').Select(x => x.Trim()))
                    {
                        if (!data.ContainsKey(param))
                        {
                            data[param] = null;
                        }
                    }

                    // This is set after the copy, so it overrides any date_id the caller supplied,
                    // in any casing.
                    data["date_id"] = dateId;

                    return dbContext.Connection.ExecuteNonQuery(saveQuery.Statement, data);
                }
            }
            // Returns 0 for null or empty data or a missing template; otherwise returns the
            // ExecuteNonQuery result.
            return 0;
        }

        /// <summary>
        /// Get a list of course ids for which the updateable flag has been set.
        /// </summary>
        /// <param name="dbContext">The orm-lite db context</param>
        /// <returns>A list of the course ids</returns>
        public List<GlobalId> GetUpdateableCooperationCourses(IOrmLiteDbContext dbContext)
        {
            var courses = dbContext.Connection.Select<CooperationCourse>(cc => cc.HasCourseUpdates == true);
            if (courses == null)
            {
                return null;
            }

            return courses.Select(c => GlobalId.Parse(c.MasterCourseId)).ToList();
        }

        #region Impl

        private static readonly ILog s_log = LogManager.GetLogger(typeof(CourseRepositoryBase));
        private static readonly Version s_version1921 = new Version(19, 2, 1);
        private static readonly Version s_privoria42079 = new Version(4, 20, 79);
        private static readonly Version s_privoria50211 = new Version(5, 2, 11);
        private static readonly Version s_lissy200401 = new Version(20, 4, 1);

        private GlobalId GetLecturerGlobalId(LecturerQualification x) => new GlobalId(State.VendorId, GlobalId.LecturerType, x.LecturerId);
        private GlobalId GetAlternativeCourseId(CourseAlternatives x) => State.GlobalizeCourseId(x.AlternativeId);
        /// <summary>
        /// Only an unset value takes the configured default, so an explicit true or false is kept.
        /// </summary>
        private void ApplyRemoveUnlocalizedContentsDefault(KeyValuePair<string, LocalizedContents> x)
        {
            if (!x.Value.RemoveUnlocalizedContents.HasValue)
            {
                x.Value.RemoveUnlocalizedContents = ConfigurationManager.Settings.ExportOptions.RemoveUnlocalizedContents;
            }
        }
        #endregion Impl
    }
}

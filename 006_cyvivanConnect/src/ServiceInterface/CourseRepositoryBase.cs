namespace cyvivan.Connect.ServiceInterface
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using ServiceStack;
    using ServiceStack.OrmLite;
    using cyvivan.Connect.ServiceModel;

    /// <summary>
    /// Base repository for courses initially created for export to connect.
    /// Before a modification in the repository for connect is done, please try to implement
    /// the modification in this repository.
    /// </summary>
    public abstract partial class CourseRepositoryBase : ICourseRepository
    {
        #region Constants

        /// <summary>
        /// Basic export tag for PrivoRia 5. Each calculated field needs an unique tag, therefore it
        /// has to be combined with the operation id.
        /// </summary>
        public const string TAG_EXPORT_BASE = "cyvivan:export:";

        public const string TAG_EXPORT_DUMMY_DATE = TAG_EXPORT_BASE + "date_fill_in";

        #endregion

        /// <summary>
        /// ConfigurationManager instance
        /// </summary>
        public IConfigurationManager ConfigurationManager { get; set; }

        public cyvivanConnectState State { get; set; }

        public ISqlDialectHelper SqlDialectHelper { get; set; }

        public ITaxRateRepository TaxRateRepository { get; set; }

        #region Categories

        /// <summary>
        /// Loads the categories for the given dbContext.
        /// </summary>
        /// <param name="dbContext">IDbContext instance</param>
        public virtual List<Category> GetCategories(IOrmLiteDbContext dbContext)
        {
            // Categories are keyed by local id so staff and extra data can be attached by id; a
            // duplicate local id makes ToDictionary throw.
            SqlCommand query = this.ConfigurationManager.SqlTemplates.GetQuery("Categories", "Categories", SqlCommandType.Query);
            var result = dbContext.Connection.SqlList<Category>(query.Statement)
                                  .ToDictionary(x => x.Id.LocalId);

            //Add category staffers
            var categoryStafferQuery = this.ConfigurationManager.SqlTemplates.GetQuery("Categories", "CategoryStaff", SqlCommandType.Query);

            // Staff and extra data queries are optional templates; when a template is missing or
            // empty the categories are returned without that data.
            if (categoryStafferQuery != null && !categoryStafferQuery.Statement.IsNullOrEmpty())
            {
                foreach (var staffer in dbContext.GetReferences<CategoryStaffer>(categoryStafferQuery, x => x.CategoryId))
                {
                    // Staff rows for categories not in the category list are ignored.
                    if (result.ContainsKey(staffer.Key))
                    {
                        result[staffer.Key].Staff = staffer.Value;
                    }
                }
            }

            var dynamicContentQuery = this.ConfigurationManager.SqlTemplates.GetQuery("Categories", "DynamicContent", SqlCommandType.Query);
            if (dynamicContentQuery != null && !dynamicContentQuery.Statement.IsNullOrEmpty())
            {
                var dynamicData = dbContext.DynamicQuery(dynamicContentQuery.Statement);

                foreach (var data in dynamicData)
                {
                    object rawId;

                    // The id column is accepted in either casing because the extra data query is
                    // user-defined.
                    if (data.TryGetValue("categoryId", out rawId) || data.TryGetValue("CategoryId", out rawId))
                    {
                        string categoryId = rawId.ToString();

                        Category cat;

                        if (!categoryId.IsNullOrEmpty() && result.TryGetValue(categoryId, out cat))
                        {
                            // The whole row becomes the category's extra data; if two rows share a
                            // category id, the later row wins.
                            cat.DynamicData = data;

                            // The id column is removed so only the extra fields remain; both
                            // casings are removed, since either may be present.
                            cat.DynamicData.Remove("categoryId");
                            cat.DynamicData.Remove("CategoryId");
                        }
                    }
                }
            }

            return result.Values.ToList();
        }

        /// <summary>
        /// Recursively attaches each category's children, looked up by the parent's id string, and
        /// returns the same parent instance.
        /// </summary>
        private static Category fillTree(Dictionary<string, IGrouping<string, Category>> childrenGroups, Category parentCat)
        {
            var parentId = parentCat.Id.ToString();

            if (childrenGroups.ContainsKey(parentId))
            {
                foreach (var childCat in childrenGroups[parentId])
                {
                    var child = fillTree(childrenGroups, childCat);

                    parentCat.Children.Add(child);
                }
            }

            return parentCat;
        }

        #endregion

        #region Course processing

        /// <summary>
        /// Gets the course staffer e mail by course id.
        /// </summary>
        /// <param name="dbContext">The DB context.</param>
        /// <param name="courseId">The cource identifier.</param>
        public abstract string GetCourseStafferEMailByCourseId(IOrmLiteDbContext dbContext, GlobalId courseId);

        /// <summary>
        /// Gets the course mail files.
        /// </summary>
        /// <param name="dbContext">The dbContext</param>
        /// <param name="courseIds">List of course ids.</param>
        public abstract List<AttachmentTemplate> GetCourseMailFiles(IOrmLiteDbContext dbContext, List<GlobalId> courseIds);

        /// <summary>
        /// Loads the assignment details for the given assignment Ids.
        /// </summary>
        /// <param name="dbContext">The datbase context database context</param>
        /// <param name="lecAssignIds">The assignment ids</param>
        /// <returns>
        /// return list of lecturer assignment
        /// </returns>
        public abstract List<LecturerAssignment> GetLecturerAssignments(IOrmLiteDbContext dbContext, List<string> lecAssignIds);

        /// <summary>
        /// Gets the course id.
        /// </summary>
        /// <param name="dbContext">The connection.</param>
        /// <param name="semester">The semester.</param>
        /// <param name="courseNumber">The course number.</param>
        /// <returns>The internal course Id</returns>
        public abstract string GetCourseId(IOrmLiteDbContext dbContext, string semester, string courseNumber);

        /// <summary>
        /// Gets the online access infos.
        /// </summary>
        /// <param name="dbContext">The DB context.</param>
        /// <param name="courseRegistrationContainers">The entries.</param>
        public abstract List<CourseOnlineAccessData> GetOnlineAccessInfos(IOrmLiteDbContext dbContext,
            List<CourseRegistrationContainer> courseRegistrationContainers);
            
        public abstract CourseDetails CreateCourseRequest(IOrmLiteDbContext dbContext, CourseRequest courseRequest);

        public abstract List<string> GetOrganizedCourseIds(IOrmLiteDbContext dbContext, GetOrganizedCourses request);

        public abstract GlobalId CreateOrganizedCourse(IOrmLiteDbContext dbContext, CreateOrganizedCourse request);

        public abstract GlobalId UpdateOrganizedCourse(IOrmLiteDbContext dbContext, UpdateOrganizedCourse request);

        public abstract void DeleteOrganizedCourse(IOrmLiteDbContext dbContext, DeleteOrganizedCourse request);

        public abstract CoursePlanningMailResult UpdateLecturedCourse(IOrmLiteDbContext dbContext, UpdateLecturedCourse request);

        public abstract void UpdateCourseDetails(IOrmLiteDbContext dbContext, UpdateCourseDetails request);

        public abstract CoursePlanningState GetCoursePlanningState(IOrmLiteDbContext dbContext, GlobalId courseId);

        public abstract void UpdateCoursePlanningState(IOrmLiteDbContext dbContext, GlobalId courseId, CoursePlanningState planningState);
        
        public abstract List<CourseDate> GetCourseDatesByIds(IOrmLiteDbContext dbContext, List<int> courseDateIds);

        public abstract void PersistBillableDateChanges(IOrmLiteDbContext dbContext, BillableCourse billableCourse);

        public abstract GlobalId CreateCooperationCourse(IOrmLiteDbContext dbContext, ImportCooperationCourse request);

        public abstract CooperationParticipant GetCooperationParticipation(IOrmLiteDbContext dbContext, GlobalId courseId);

        public abstract CooperationParticipant PublishCooperationCourse(IOrmLiteDbContext dbContext, GlobalId courseId);

        public abstract void UpdateCooperationCourses(IOrmLiteDbContext dbContext, List<CourseDetails> courses);
        
        public abstract void ValidateConversionCouponCourse(IOrmLiteDbContext dbContext);

        /// <summary>
        /// Gets the course status for the given course ids.
        /// </summary>
        /// <param name="dbContext">The DB context.</param>
        /// <param name="localCourseIds">The course ids.</param>
        /// <param name="explainStatus">if set to true then the status will be explained.</param>
        public List<CourseStatus> GetCourseStatus(IOrmLiteDbContext dbContext,
            IEnumerable<string> localCourseIds, bool explainStatus)
        {
            // An empty list is allowed and passes through to the query; only null is rejected.
            ServiceStack.AssertExtensions.ThrowIfNull(localCourseIds);

            DbExtensions.SqlParameterDic parameter = dbContext.GetCourseIdsParameterDic(localCourseIds);

            //Change 'CourseId in' to 'CourseId = courseId' for performance
            var vars = this.ConfigurationManager.SqlTemplates.GetVariables("Variables");
            // CourseId and IDs both take the parameter fragment built from the given ids, so the
            // templates can use either name.
            vars["CourseId"] = parameter.SqlFragment;
            vars["IDs"] = parameter.SqlFragment;
            // The original CourseIdWhere is kept as CourseIdWhereRaw before it is overwritten with
            // the single-id form, for templates that still need the list form.
            vars["CourseIdWhereRaw"] = vars["CourseIdWhere"];
            vars["CourseIdWhere"] = vars["CourseIdWhereId"];
            // Sub-module expansion is switched off for the status query.
            vars["SubModuleQuery"] = "0";
            vars["IsPrivoria5"] = dbContext.State.IsPrivoriaV5() ? "1" : "0";

            using (new StopWatchContext("GetCourseStatus"))
            {
                //Build SQL
                SqlCommand statusQuery = this.ConfigurationManager.SqlTemplates.GetQuery("CourseStatus", "CourseStatusDerived", SqlCommandType.Query);
                string statusSql = vars.Eval(statusQuery.Statement);

                List<CourseStatus> result = dbContext.Connection.SqlList<CourseStatus>(statusSql, parameter);

                if (explainStatus)
                {
                    // Explaining the status also checks each course against the current export,
                    // which costs extra queries, so it runs only on request.
                    CheckIfCourseIsInCurrentExport(dbContext, vars, parameter, result);
                }

                return result;
            }
        }

        #endregion

        /// <summary>
        /// Get course ids that have changed since the last export. All entries that are inside the result have an
        /// DbChangeAction of Insert, Update or Delete.
        /// </summary>
        /// <param name="ctx">The course export context</param>
        public int GetDiffCourseIds(CourseExportContext ctx)
        {
            //Get course data

            bool core = ctx.OnlyCoreData;
            // Loads only core data (no bookings or rerouting) because only the hash per course is
            // compared here; the caller's flag is restored right after, so the context is left as
            // it was given.
            ctx.OnlyCoreData = true;
            GetCourseDetails(ctx, null);
            ctx.OnlyCoreData = core;

            ctx.StopWatch.Measure("Diff status - load course data", writeToDebugLog: true);

            //Get old hashs
            var oldHashMap = this.GetWebChanges(ctx.DbContext, ctx.ExportTargetId);

            ctx.StopWatch.Measure("Diff status - load web changes data", writeToDebugLog: true);

            //Compare them to new courses

            //Remove identical courses. They do not need to be exported
            foreach (var oldCourse in oldHashMap)
            {
                CourseDetails newCourse;
                if (ctx.Courses.TryGetValue(oldCourse.Key, out newCourse))
                {
                    // Equal hash means the course is unchanged since the last export for this
                    // target, so it is dropped and will not be exported again.
                    if (oldCourse.Value == newCourse.HashCode)
                    {
                        ctx.Courses.Remove(oldCourse.Key);
                    }
                    else
                    {
                        // Present in both the old and new sets with a different hash, so the
                        // course is re-exported as an update.
                        newCourse.DbChangeAction = DbChangeAction.update;
                    }
                }
                else //Course deleted
                {
                    //Insert deletion information
                    ctx.Courses[oldCourse.Key] = new CourseDetails()
                    {
                        CourseId = oldCourse.Key,
                        HashCode = oldCourse.Value,
                        DbChangeAction = DbChangeAction.delete
                    };
                }
            }

            //Mark all new courses
            foreach (var newCourse in ctx.Courses.Values.Where(x => x.DbChangeAction == DbChangeAction.none))
            {
                // Any course still at None had no stored hash for this target, so it is new to the
                // web side.
                newCourse.DbChangeAction = DbChangeAction.insert;
            }

            ctx.StopWatch.Measure("Diff status - compare courses", writeToDebugLog: true);

            //Insert that result to database as ITEM_TEMP_EXPORT or #t1
            PopulateTempTable(ctx.DbContext, ctx);

            ctx.StopWatch.Measure("Populate temp table", writeToDebugLog: true);

            // The count includes the deletion entries added above, not only courses found in the
            // database.
            return ctx.Courses.Count;
        }

        /// <summary>
        /// Fills the temporary id table with the local ids of all courses in the diff, including
        /// deleted ones, so later queries can join against it.
        /// </summary>
        private void PopulateTempTable(IOrmLiteDbContext dbContext, CourseExportContext ctx)
        {
            //Delete all previous data
            if (dbContext.IsOracle())
            {
                // The table is cleared on every call so rows from an earlier export cannot leak
                // into this one, even when there are no courses.
                dbContext.Connection.ExecuteNonQuery("delete from ITEM_TEMP_EXPORT");
            }
            else
            {
                dbContext.Connection.ExecuteNonQuery("delete from #t1");
            }

            //Exit if there are no courses
            if(ctx.Courses.IsNullOrEmpty())
            {
                // Returning only after the delete leaves the table empty rather than stale when
                // nothing changed.
                return;
            }

            var dbUpdateContext = dbContext.CreateSqlBatch<string>();

            // A local target writes the id into the nr column (CourseId on Oracle); any other
            // target type writes into kurs_id.
            if(this.ConfigurationManager.Settings.TargetSystemOptions.TargetType == TargetSystemEnum.Privoria)
            {
                if (dbContext.IsOracle())
                {
                    // Oracle has no multi-row VALUES list, so each row becomes an "into" clause of
                    // one INSERT ALL, which must end with a SELECT from DUAL.
                    dbUpdateContext.WithPreSql("INSERT ALL\r\n")
                                .WithMainSql("into ITEM_TEMP_EXPORT(CourseId) values (:knr)", Environment.NewLine)
                                .WithPostSql("SELECT 1 FROM DUAL;");
                }
                else if (dbContext.IsSqlServer2005)
                {
                    // SQL Server 2005 does not accept multi-row VALUES lists, so each id gets its
                    // own insert statement separated by new lines.
                    dbUpdateContext.WithPreSql("")
                               .WithMainSql("insert into #t1(nr) values(@knr)", Environment.NewLine)
                               .WithPostSql("");
                }
                else
                {
                    // Newer SQL Server versions take one insert with a comma-separated VALUES
                    // list, e.g. "insert into #t1(nr) values (@knr),(@knr)" with one parameter set
                    // per row.
                    dbUpdateContext.WithPreSql("insert into #t1(nr) values ")
                               .WithMainSql("(@knr)", ",")
                               .WithPostSql("");
                }
            } else {
                dbUpdateContext.WithPreSql("insert into #t1(kurs_id) values ")
                               .WithMainSql("(@knr)", ",")
                               .WithPostSql("");
            }            

            dbUpdateContext.WithParams((item, paramsMap) =>
            {
                paramsMap["knr"] = item;
            });

            // Ids are made distinct because several entries can share a local id; rows are sent in
            // batches of 50.
            dbUpdateContext.ExecuteBatch(ctx.Courses.Values.Select(c => c.GetLocalId()).Distinct(), 50);
        }

        #region Msp Infos

        /// <summary>
        /// Enhances the given order details with course details
        /// </summary>
        public virtual void LoadCourseDetails<TOrderDetail, TAttendant>(IOrmLiteDbContext dbContext,
            IEnumerable<TOrderDetail> orderDetails, bool explainStatus = false)
            where TOrderDetail : OrderDetailBase<TOrderDetail, TAttendant>
            where TAttendant : Attendant
        {
            // Null or empty input is a no-op.
            if (orderDetails.IsNullOrEmpty()) return;

            var courseIds = orderDetails
                .Where(x => !x.CourseId.IsEmpty())
                .Select(x => x.CourseId.LocalId)
                .ToList();

            // Details are keyed by local course id; order lines whose course could not be loaded
            // are skipped below.
            var courses = this.GetCourseDetails(dbContext, courseIds, explainStatus)
                .ToDictionary(x => x.CourseId);

            var filteredDetails = orderDetails.Where(x => !x.CourseId.IsEmpty());

            foreach (var orderDetail in filteredDetails)
            {
                var courseId = orderDetail.CourseId.LocalId;

                if (!courses.ContainsKey(courseId)) continue;

                orderDetail.Course = courses[courseId];
                // The line's global id is copied onto the course, replacing the one produced by
                // loading.
                orderDetail.Course.GlobalId = orderDetail.CourseId;

                foreach (OdSubModule<TOrderDetail, TAttendant> subModule in orderDetail.SubModules2.Safe())
                {
                    foreach (var subOderDetail in subModule.OrderDetails.Safe())
                    {
                        var subCourseId = subOderDetail.CourseId.LocalId;

                        if (orderDetail.Course != null && orderDetail.Course.SubModules.NotNullOrEmpty())
                        {
                            // A sub-module course is first looked up inside the parent course's
                            // own sub-modules, so it carries the parent's context.
                            var subCourse = orderDetail.Course.SubModules.SelectMany(x => x.Courses.Safe()).FirstOrDefault(x => x.CourseId == subCourseId);
                            if (subCourse != null)
                            {
                                subOderDetail.Course = subCourse;
                            }
                        }

                        // Otherwise it falls back to a course loaded directly for the order; if
                        // neither has it, the whole call fails instead of leaving a line without a
                        // course.
                        if(subOderDetail.Course == null)
                        {
                            if (courses.ContainsKey(subCourseId))
                            {
                                subOderDetail.Course = courses[subCourseId];
                            }
                            else
                            {
                                throw new NotFoundException($"Could not load course for submodule {subCourseId}.");
                            }
                        }
                    }
                }
            }
        }

        public virtual void LoadCourseDetails<TOrderDetail, TAttendant>(IOrmLiteDbContext dbContext, OrderBase<TOrderDetail, TAttendant> order, bool explainStatus = false)
            where TOrderDetail : OrderDetailBase<TOrderDetail, TAttendant>
            where TAttendant : Attendant
        {
            // A null order is treated as having no lines.
            LoadCourseDetails<TOrderDetail, TAttendant>(dbContext, (order?.OrderDetails).Safe(), explainStatus);
        }

        #endregion

        #region Course details

        /// <summary>
        /// Gets the courses with specified list of Ids.
        /// </summary>
        /// <param name="courseIdList">List of course Ids.</param>
        /// <param name="customQueries">Custom queries with signature (IDbContext instance, List of CourseStatus) => void</param>
        /// <param name="onlyCoreData">Whether to load only core course data. Otherwise some performance KPIs like no of seats will be calculated. If onlyCoreData is set, then bookings and rerouting will be skipped. </param>
        public virtual List<CourseDetails> GetCourseDetails(IOrmLiteDbContext dbContext, IEnumerable<string> courseIdList,
            bool explainStatus = false, Action<ICourseDetailsQueryContext> customQueries = null, bool onlyCoreData = false)
        {
            ServiceStack.AssertExtensions.ThrowIfNull(courseIdList);

            using (var ctx = new GetCourseDetailsQueryContext(dbContext, this.ConfigurationManager.SqlTemplates, courseIdList, explainStatus, onlyCoreData))
            {
                // Disposing the query context ends its use here; the details are copied into a
                // list before that happens.
                return GetCourseDetails(ctx, customQueries).Values.ToList();
            }
        }

        #endregion
    }
}

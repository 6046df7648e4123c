/*
 * Runs course detail queries built from SQL templates in the configuration against the OrmLite
 * connection. Templates are fetched by section and name from ConfigurationManager.SqlTemplates and
 * filled with template variables. The search and info screen queries also use a
 * WhereClauseSqlBuilder that binds request values as parameters. Course results come from handing
 * course ids to a GetCourseDetailsQueryContext and GetCourseDetails. The refresh methods seed that
 * context with existing CourseDetails objects, so the loaders write into those objects in place,
 * while the info screen queries return raw rows as dictionaries.
 */
using static cyvivan.Connect.ServiceInterface.ScriptHelper;
using ServiceStack;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using cyvivan.Connect.ServiceInterface.Localization;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
	public abstract partial class CourseRepositoryBase : ICourseRepository
	{
		/// <summary>
		/// Re-runs the given loaders on courses the caller already holds, covering each course and
		/// every course of its sub-modules in one query context. Nothing happens when either
		/// courses or queries is null or empty.
		/// </summary>
		public virtual void RefreshCourseDetailsBeforeMail(IOrmLiteDbContext dbContext,
			IEnumerable<CourseDetails> courses, bool explainStatus, params Action<IOrmLiteDbContext, ICourseDetailsQueryContext>[] queries)
		{
			if (courses.IsNullOrEmpty() || queries.IsNullOrEmpty())
			{
				return;
			}

			var courseIds = new List<string>();
			foreach (var x in courses)
			{
				courseIds.Add(x.CourseId);
				if (!x.SubModules.IsNullOrEmpty())
				{
					foreach (var sub in x.SubModules)
					{
						if (!sub.Courses.IsNullOrEmpty())
						{
							courseIds.AddRange(sub.Courses.Select(subC => subC.CourseId));
						}
					}
				}
			}

			// The context gets every id up front, and the seeding below puts the caller's objects
			// into its Courses dictionary. The loaders therefore update those objects rather than
			// new ones, and a course id that appears twice keeps the object seen last.
			using (var queryContext = new GetCourseDetailsQueryContext(dbContext,
							    ConfigurationManager.SqlTemplates, courseIds, explainStatus))
			{
				// we need this preloaded to get times, dates and venues!
				foreach (var x in courses)
				{
					queryContext.Courses[x.CourseId] = x;
					if (!x.SubModules.IsNullOrEmpty())
					{
						foreach (var sub in x.SubModules.Where(sub => sub.Courses != null).SelectMany(sub => sub.Courses))
						{
							queryContext.Courses[sub.CourseId] = sub;
						}
					}
				}

				// Loaders run in the order passed and share one context, which is disposed only
				// after the last loader.
				foreach (var query in queries) query(dbContext, queryContext);
			}
		}

		/// <summary>
		/// Applies an already filled course status to a cached course detail result.
		/// </summary>
		/// <remarks>
		/// Note: Must not change the cached Details!
		/// </remarks>
		public void RefreshCourseDetailsOnCacheHit(IOrmLiteDbContext dbContext, IEnumerable<CourseDetails> hits,
		    Dictionary<string, CourseStatus> statusByCourseId, bool explainStatus = false)
		{
			// Both scripts are fetched once and reused for every hit in the post-processing below.
			var preLoadScript = ConfigurationManager.GetCompiledScript<ICustomCourseProcessor>("01-CoursePre");
			var postLoadScript = ConfigurationManager.GetCompiledScript<ICustomCourseProcessor>("02-CoursePost");

			// that we do not have to reload whe buyment of some events changes (which is there only if there is a reservation!),
			// we must reload the variations before updating the status
			var missingVariationIds = hits
				.Where(cd => !cd.Variations.IsNullOrEmpty() && statusByCourseId.TryGetValue(cd.CourseId, out var s) && s.CurAttend != cd.Variations.Sum(v => v.CurAttend)).ToArray();

			// A hit is picked above when it has variations and a status whose CurAttend differs
			// from the sum of its variations' CurAttend, for example status 7 against variations
			// of 3 and 3. Only those hits get their variations reloaded, and hits without an entry
			// in statusByCourseId are never picked.
			if (missingVariationIds.Length > 0)
			{
				using var queryContext = new GetCourseDetailsQueryContext(dbContext, 
					ConfigurationManager.SqlTemplates, missingVariationIds.Select(x => x.CourseId).ToArray(), explainStatus: explainStatus);

				foreach (var mv in missingVariationIds)
				{
					// The hit objects themselves go into the context, so LoadVariations replaces
					// their variations in place before the status is copied onto them.
					queryContext.Courses[mv.CourseId] = mv;
				}
				
				LoadVariations(queryContext, queryContext.Courses);
			}
			
			// do this for all items that have a status (filled on start or from config if course detail was at least once refreshed)
			foreach (var x in hits)
			{
				// Hits without a status entry keep their cached values and are not post-processed.
				if (!statusByCourseId.ContainsKey(x.CourseId))
				{
					continue;
				}

				// PopulateWith copies the status's matching property values onto the course before
				// post-processing, so the scripts see the current status.
				x.PopulateWith(statusByCourseId[x.CourseId]);

				// here we can add more post-processing, e.g. what do we want to show in a 
				// info screen / slideshow item (formerly "kachel") 
				// = all but address, instructors, links and online course detail data

				PostProcessCourseDetails(x, explainStatus, preLoadScript, postLoadScript);
			}
		}

		/// <summary>
		/// Runs the CourseCheckVisibility template, evaluated with variablesDic and bound with
		/// parametersDic. Every course whose id is not among the returned ids is marked not visible
		/// with the CourseNotInSelection reason. Courses that are found keep their Visible value
		/// unchanged.
		/// </summary>
		private void CheckIfCourseIsInCurrentExport(IOrmLiteDbContext dbContext,
			Dictionary<string, object> variablesDic, 
			Dictionary<string, object> parametersDic, 
			IEnumerable<CourseStatus> courseList)
		{
			var sqlTemplate = ConfigurationManager.SqlTemplates.GetQuery(
				"CourseDetails", "CourseCheckVisibility");

			var sqlQuery = variablesDic.Eval(sqlTemplate.Statement);
			var courseIdsInDb = dbContext.Connection.SqlList<string>(sqlQuery, parametersDic).ToHashSet();

			foreach (var course in courseList)
			{
				if (!courseIdsInDb.Contains(course.CourseId))
				{
					course.Visible = false;
					// The reason containers are created on demand, so the reason can be added to a
					// course that had none.
					course.NotVisibleReasons ??= new ListOfReasons();
					course.NotVisibleReasons.Reasons ??= new List<Reason>();
					course.NotVisibleReasons.Reasons.AddError("CourseNotInSelection", CourseNotVisibleReasons.CourseNotInSelection);
				}
			}
		}

		/// <summary>
		/// Hook for derived repositories; the base class loads no dynamic fields.
		/// </summary>
		protected virtual void LoadDynamicFields(ICourseDetailsQueryContext ctx,
			Dictionary<string, CourseDetails> coursesDic)
		{
			// no op
		}

		/// <summary>
		/// Checks if the database version is high enough.
		/// </summary>
		protected bool HasMinDbVersion(Version minPrivoria4Version, Version minPrivoria5Version, Version minLissyVersion)
		{
			// A missing or unparsable DbVersion fails every check.
			if (!Version.TryParse(State?.DbVersion, out var ver))
			{
				return false;
			}

			switch (ConfigurationManager.Settings.TargetSystemOptions.TargetType)
			{
				case TargetSystemEnum.LISSY:
					// A null minimum means no requirement, so any parsable version passes.
					return minLissyVersion == null || ver >= minLissyVersion;
				case TargetSystemEnum.Privoria:
					// The threshold is chosen by major version. With a version-4 minimum of 4.8
					// and a version-5 minimum of 5.1, a database at 5.0 fails, while one at 4.9
					// passes.
					return ver.Major >= 5 ? minPrivoria5Version == null || ver >= minPrivoria5Version : minPrivoria4Version == null || ver >= minPrivoria4Version;
				default:
					return false;
			}
		}

		/// <summary>
		/// Waiting and Einzelreservierung bookings need a quantity of 2. A parent-child booking
		/// under ParentHasChild needs 2 for the course itself but 1 when a variant is checked.
		/// Everything else needs 1.
		/// </summary>
		private int GetMinQty(CourseDetails course, bool checkingVariant = false)
		{
			if (course.BookingMode.IsIn(RegistrationMode.Waiting, RegistrationMode.Einzelreservierung))
			{
				return 2;
			}

			if (course.BookingMode == RegistrationMode.ParentChild && ConfigurationManager.Settings.BookingOptions.ParentChildMode == ParentChildMode.ParentHasChild)
			{
				return !checkingVariant ? 2 : 1;
			}

			return 1;
		}


		public Dictionary<string, int> GetWebChanges(IOrmLiteDbContext dbContext, int exportTarget)
		{
			// Grouping by SID makes each dictionary key appear once, with its highest HASHCODE.
			// The export target is formatted into the SQL by SqlFmt rather than bound as a
			// parameter.
			return dbContext.Connection.Dictionary<string, int>(
				"select SID, max(HASHCODE) from ITEM_WEB_CHANGES where TABLENAME='CourseDetails' and EXPORTTARGET={0} group by SID".SqlFmt(exportTarget));
		}

		public virtual string GetRandomCourseId(IOrmLiteDbContext dbContext)
		{
			var sqlTemplate = ConfigurationManager.SqlTemplates.GetQuery("Random", "RandomCourseId");
			var vars = ConfigurationManager.SqlTemplates.GetVariables("Variables");
			var sqlQuery = vars.Eval(sqlTemplate.Statement);
			return dbContext.Connection.Single<string>(sqlQuery);
		}

		public List<Qualification> GetQualifications(IOrmLiteDbContext dbContext, List<GlobalId> qualificationIds)
		{
			// Empty input and a missing template both return null rather than an empty list.
			if (qualificationIds.IsNullOrEmpty())
			{
				return null;
			}

			var sqlTemplate = ConfigurationManager.SqlTemplates.GetQuery("Categories", "QualificationsById");
			if (sqlTemplate.Statement.IsNullOrEmpty())
			{
				return null;
			}

			// get qual id for export out of category id
			var qualIds = qualificationIds.Select(x => x.LocalId.Replace("KAT", string.Empty));

			var vars = ConfigurationManager.SqlTemplates.GetVariables("Variables");
			// The ids become a parameter dictionary. Its SqlFragment is written into the template
			// as IDs, and the dictionary itself is passed as the query parameters. For example,
			// category "KAT12" is queried as "12".
			var sqlParams = dbContext.GetCourseIdsParameterDic(qualIds);
			vars["IDs"] = sqlParams.SqlFragment;
			var sqlQuery = vars.Eval(sqlTemplate.Statement);

			return dbContext.Connection.SqlList<Qualification>(sqlQuery, sqlParams);
		}

		public List<CourseDetails> ExecConditionalQuery(IOrmLiteDbContext dbContext, ConditionalCourseLookup query)
		{
			// Runs the named base query to get a set of course ids, checks each precondition
			// against it, then loads the course details of those ids. It throws when the name is
			// missing, the template is blank, the base query finds nothing, or a precondition
			// returns a different number of ids.
			if (query.Name.IsNullOrEmpty())
			{
				throw new cyvivanConnectArgumentMissingException(nameof(query.Name));
			}

			var sqlTemplate = ConfigurationManager.SqlTemplates.GetQuery("ConditionalCourseLookup", query.Name);
			if (sqlTemplate.Statement.IsNullOrEmptyAfterTrim())
			{
				throw new cyvivanConnectException("SqlTemplateMissing",
					$"Sql template for custom query '{query.Name}' is null or empty!");
			}

			// Parameter names get a lower-case first letter and are matched case-insensitively.
			// Two parameters whose names differ only in case, or repeat, make ToDictionary throw.
			var paramDic = query.Parameters?.ToDictionary(k => k.Name.FirstCharacterToLower(), v => (object)v.Value, StringComparer.CurrentCultureIgnoreCase) ?? new Dictionary<string, object>();
			var queryResult = dbContext.Connection.SqlList<string>(sqlTemplate.Statement, paramDic).ToHashSet();

			if (queryResult.IsNullOrEmpty())
			{
				throw new NotFoundException($"Base query for conditional query '{query.Name}' does not return any data!");
			}

			foreach (var precondition in query.Preconditions.Safe())
			{
				// the parameters that this precondition will get are either supplied directly or taken from the "general" parameter dic...
				var preconParamDic = precondition.Parameters?.ToDictionary(k => k.Name.FirstCharacterToLower(),
									     v => (object)v.Value, StringComparer.CurrentCultureIgnoreCase)
				                     ?? new Dictionary<string, object>();
				foreach (var paramRef in precondition.ParamRefs.Safe())
				{
					// Referenced general parameters only fill names the precondition does not set
					// itself, so the precondition's own values win.
					if (paramDic.TryGetValue(paramRef, out var val) && !preconParamDic.ContainsKey(paramRef))
					{
						preconParamDic[paramRef.FirstCharacterToLower()] = val;
					}
				}

				//... and SQL is taken from config inline or part of rules
				string preconditionSql;
				// Inline CustomSql takes precedence. Only when it is blank is the template named
				// after the precondition looked up.
				if (precondition.CustomSql.IsNullOrEmptyAfterTrim())
				{
					var preconditionSqlTemplate = ConfigurationManager.SqlTemplates.GetQuery("ConditionalCourseLookup", precondition.Name);
					if ((preconditionSqlTemplate?.Statement).IsNullOrEmptyAfterTrim())
					{
						throw new cyvivanConnectException("SqlTemplateMissing", $"Template for precondition {precondition.Name} is null or empty!");
					}

					preconditionSql = preconditionSqlTemplate?.Statement;
				}
				else
				{
					preconditionSql = precondition.CustomSql;
				}
				
				var preconditionResult = dbContext.Connection.SqlList<string>(preconditionSql, preconParamDic).ToHashSet();
				// Only the counts of distinct ids are compared, not the ids themselves. With a
				// base result of three ids, any precondition returning three distinct ids passes,
				// and one returning two fails.
				if (preconditionResult.Count != queryResult.Count)
				{
					throw new cyvivanConnectException("PreconditionNotFulfilled", precondition.FailureMessage.WithDefault(
						$"Precondition '{precondition.Name}' for conditional query '{query.Name}' was not met!"));
				}
			}

			// The using declaration keeps the context open until the method returns, after
			// GetCourseDetails has read it.
			using var queryContext = new GetCourseDetailsQueryContext(dbContext, ConfigurationManager.SqlTemplates, queryResult, explainStatus: false);
			if (query.Options != null)
			{
				// Non-empty options from the query are merged over the configured status
				// processing options, for this lookup only.
				var statusOptions = ConfigurationManager.GetStatusProcessingOptions()
				                                        .MergeNonEmptyOptions(query.Options);
				queryContext.StatusProcessingOptions = statusOptions;
			}
			
			return GetCourseDetails(queryContext).Values.ToList();
		}

		/// <summary>
		/// Runs the SearchCourses template with SearchString bound as a parameter, then loads
		/// details for the course ids it returns. It returns null, not an empty list, when the
		/// template is blank, no rows are found, or no row yields a usable id.
		/// </summary>
		public List<CourseDetails> GetCourseCandidates(IOrmLiteDbContext dbContext, SearchCourses req)
		{
			var sqlTemplateBase = ConfigurationManager.SqlTemplates.GetQuery("SearchCourse",
					"SearchCourses");
			
            if (!string.IsNullOrWhiteSpace(sqlTemplateBase?.Statement))
			{
				var vars = SqlTemplateExtensions.GetDefaultVariables(ConfigurationManager, State);
				var query = new WhereClauseSqlBuilder(SqlDialectHelper, "where 1=1");
				query.AddVars(vars);
				query.AddParam(nameof(req.SearchString), req.SearchString);

				var paramQuery = query.Build();
				var sqlQuery = paramQuery.Eval(sqlTemplateBase.Statement, false); 
				var result = dbContext.DynamicQuery(sqlQuery.Sql, sqlQuery.Args).ToList();
			    if (!result.IsNullOrEmpty())
			    {
			        var courseIds = new List<string>();
			        foreach (var item in result)
			        {
			            // A CourseId value counts when it is a non-empty string or a positive int.
			            // Values of other types, such as long, are skipped.
			            if (item.TryGetValue("CourseId", out var temp))
			            {
                            // try to read as pure string first
							var cid = temp as string;
			                if (cid != null && !string.IsNullOrEmpty(cid))
			                {
			                    courseIds.Add(cid);
			                }
							else if (temp is int id)
			                {
				                if (id > 0)
				                {
				                    courseIds.Add(id.ToString());
				                }
			                }
			            }
			        }

			        if (!courseIds.IsNullOrEmpty())
			        {
				        return GetCourseDetails(dbContext, courseIds, explainStatus: false);
			        }
			    }
			}

			return null;
		}
		
		public List<IDictionary<string, object>> GetCourseDateDetails(IOrmLiteDbContext dbContext, GetCourseDateDetails request)
		{
			var sqlTemplate = ConfigurationManager.SqlTemplates.GetQuery("InfoScreen",
				"CourseDateDetails");
			
			var vars = ConfigurationManager.SqlTemplates.GetVariables("Variables");
			// ExportTarget is set after the general variables, and the InfoScreen variables are
			// copied over both, so an InfoScreen entry with the same key overrides them.
			vars["ExportTarget"] = ConfigurationManager.Settings.ExportOptions.ExportTarget;
			
			foreach (var infoScreenVarsItem in ConfigurationManager.SqlTemplates.GetVariables("InfoScreen"))
				vars[infoScreenVarsItem.Key] = infoScreenVarsItem.Value;
			// Without a Size the query is limited to TOP 1; a Size of 5 gives TOP 5.
			vars["TOP"] = $"TOP {request.Size.GetValueOrDefault(1)}";
			
			// Venue ids are sent as their LocalId converted to int, together with the tags and the
			// date range.
			var paramQuery = new WhereClauseSqlBuilder(SqlDialectHelper, "where 1=1")
				.AddVars(vars)
				.AddParam("Tags", request.Tags)
				.AddParam("VenueIds", request.VenueIds.Select(v => v.LocalId.ToInt()))
				.AddParam("StartDate", request.From)
				.AddParam("EndDate", request.To)
				.Build();
			
			var sqlQuery = paramQuery.Eval(sqlTemplate.Statement, false); 
						
			return dbContext.DynamicQuery(sqlQuery.Sql, sqlQuery.Args).ToList();
		}
		
		public List<IDictionary<string, object>> GetCourseVenueDetails(IOrmLiteDbContext dbContext, List<GlobalId> venudeIds)
		{
			if (venudeIds.IsNullOrEmpty())
			{
				return null;
			}
			
			var sqlTemplate = ConfigurationManager.SqlTemplates.GetQuery("InfoScreen",
				"CourseVenueDetails");
			
			var vars = ConfigurationManager.SqlTemplates.GetVariables("Variables");
			vars["ExportTarget"] = ConfigurationManager.Settings.ExportOptions.ExportTarget;
			
			foreach (var infoScreenVarsItem in ConfigurationManager.SqlTemplates.GetVariables("InfoScreen"))
				vars[infoScreenVarsItem.Key] = infoScreenVarsItem.Value;
			
			var paramQuery = new WhereClauseSqlBuilder(SqlDialectHelper, "where 1=1")
				.AddVars(vars)
				.AddParam("VenueIds", venudeIds.Select(v => v.LocalId.ToInt()))
				.Build();
			
			var sqlQuery = paramQuery.Eval(sqlTemplate.Statement, false); 
						
			return dbContext.DynamicQuery(sqlQuery.Sql, sqlQuery.Args).ToList();
		}
		
		/// <summary>
		/// Runs the CourseVenues template for the tags and date range, then loads the details of
		/// every venue id it returned. Each venue is paired with its count from the first query.
		/// </summary>
		public List<CourseVenueContainer> GetCourseVenues(IOrmLiteDbContext dbContext, GetCourseVenues request)
		{
			var sqlTemplate = ConfigurationManager.SqlTemplates.GetQuery("InfoScreen",
				"CourseVenues");
			
			var vars = ConfigurationManager.SqlTemplates.GetVariables("Variables");
			vars["ExportTarget"] = ConfigurationManager.Settings.ExportOptions.ExportTarget;
			
			foreach (var infoScreenVarsItem in ConfigurationManager.SqlTemplates.GetVariables("InfoScreen"))
				vars[infoScreenVarsItem.Key] = infoScreenVarsItem.Value;
			
			var paramQuery = new WhereClauseSqlBuilder(SqlDialectHelper, "where 1=1")
				.AddVars(vars)
				.AddParam("Tags", request.Tags)
				.AddParam("StartDate", request.From)
				.AddParam("EndDate", request.To)
				.Build();
			
			var sqlQuery = paramQuery.Eval(sqlTemplate.Statement, false); 
						
			var courseVenueResults = dbContext.DynamicQuery(sqlQuery.Sql, sqlQuery.Args).ToList();
			
			// Null is returned when no row carries a non-null VenueId.
			if (courseVenueResults.IsNullOrEmpty() || !courseVenueResults.Any(r => r.ContainsKey("VenueId") && r["VenueId"] != null))
			{
				return null;
			}
			
			// get venue details
			var venueDetailsList = GetCourseVenueDetails(dbContext,
				courseVenueResults.Where(r => r.ContainsKey("VenueId") && r["VenueId"] != null)
					.Select(r => new GlobalId(null, null, r["VenueId"].ToString())).ToList());
			
			var containerList = new List<CourseVenueContainer>();
			
			// Each venue is matched to the first result row whose VenueId has the same string
			// form. Only venues whose VenueCount parses as an int are kept: a count of 3 or "3"
			// keeps the venue, and a missing count drops it.
			foreach (var venue in venueDetailsList)
			{
				var item = new CourseVenueContainer { Venue = venue };
				var count = courseVenueResults.FirstOrDefault(vr =>
					vr.ContainsKey("VenueId") && venue.ContainsKey("VenueId") && vr.ContainsKey("VenueCount") && vr["VenueId"] != null &&
					venue["VenueId"] != null &&
					vr["VenueId"].ToString() == venue["VenueId"].ToString())?["VenueCount"];

				if (count != null && int.TryParse(count.ToString(), out var c))
				{
					item.Count = c;
					containerList.Add(item);
				}
			}
			
			return containerList;
		}
	}
}

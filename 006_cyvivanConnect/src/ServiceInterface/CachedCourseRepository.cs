/*
 * Wraps an ICourseRepository and adds a cache of CourseDetails keyed by course id, using helpers
 * from CachedRepositoryBase (GetCachedValues, SetCachedValue, RemoveCachedValue). Most methods
 * simply forward to the inner repository. The id-based GetCourseDetails first fetches fresh
 * statuses. It then loads only cache misses from the inner repository and refreshes hits against
 * those statuses. Entries whose revision differs from the fresh status are treated as out of date.
 * The export-context GetCourseDetails stores or evicts results depending on configuration, and the
 * create, update and delete methods for organized and lectured courses evict the affected course
 * after the inner call returns.
 */
using ServiceStack.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack.OrmLite;

using cyvivan.Connect.ServiceModel;

using ServiceStack;
using ServiceStack.Caching;
using static cyvivan.Connect.ServiceInterface.ScriptHelper;
using ExportOptions = cyvivan.Connect.ServiceModel.ExportOptions;

namespace cyvivan.Connect.ServiceInterface
{
	/// <summary>
	/// Caching <see cref="CourseRepository" />
	/// </summary>
	public class CachedCourseRepository : CachedRepositoryBase, ICourseRepository
	{
		/// <summary>
		/// Inner repository that every call reaches. Reads and misses go through it, and its
		/// results are what the cache holds.
		/// </summary>
		public ICourseRepository CourseRepository { get; set; }

		/// <summary>
		/// Cache and ConfigurationManager are not declared in this class; they are assigned here
		/// because the base cache helpers and the export caching switch read them.
		/// </summary>
		public CachedCourseRepository(ICourseRepository repo, ICacheClient cache, IConfigurationManager configManager)
		{
			CourseRepository = repo;
			Cache = cache;
			ConfigurationManager = configManager;
		}

		/// <summary>
		/// GetCourseDetails calls this before any cache lookup, so every id-based details request
		/// starts from statuses read through the inner repository.
		/// </summary>
		public List<CourseStatus> GetCourseStatus(IOrmLiteDbContext dbContext, IEnumerable<string> courseIdList, bool explainStatus)
		{
			// Do not cache the status as it is part of all course details by definition
			return CourseRepository.GetCourseStatus(dbContext, courseIdList, explainStatus);
		}

		/// <summary>
		/// Fills details into the given order details directly through the inner repository; the
		/// cache is neither read nor written.
		/// </summary>
		public void LoadCourseDetails<TOrderDetail, TAttendant>(IOrmLiteDbContext dbContext, IEnumerable<TOrderDetail> orderDetails, bool explainStatus = false)
			where TOrderDetail : OrderDetailBase<TOrderDetail, TAttendant>
			where TAttendant : Attendant
		{
			CourseRepository.LoadCourseDetails<TOrderDetail, TAttendant>(dbContext, orderDetails, explainStatus);
		}

		/// <summary>
		/// Same as the overload above but for a whole order, also bypassing the cache.
		/// </summary>
		public void LoadCourseDetails<TOrderDetail, TAttendant>(IOrmLiteDbContext dbContext, OrderBase<TOrderDetail, TAttendant> order, bool explainStatus = false)
			where TOrderDetail : OrderDetailBase<TOrderDetail, TAttendant>
			where TAttendant : Attendant
		{
			CourseRepository.LoadCourseDetails<TOrderDetail, TAttendant>(dbContext, order, explainStatus);
		}

		/// <summary>
		/// Returns details for the requested ids by combining cached entries with reloads. Statuses
		/// are fetched first because both the hit refresh and the revision check depend on them.
		/// </summary>
		public List<CourseDetails> GetCourseDetails(IOrmLiteDbContext dbContext, IEnumerable<string> courseIdList, bool explainStatus = false, Action<ICourseDetailsQueryContext> additionalQueries = null, bool onlyCoreData = false)
		{
			// use a temp variable to keep the course status Ids as a value converter processes them on caching.
			// We need a dictionary with course Ids as keys and not the revisions, so that we can compare the revisions if they are in cache.
			var statusByCourseId = GetCourseStatus(dbContext, courseIdList, explainStatus).ToSafeDictionary(x => x.CourseId);

			// The first delegate loads the ids not found in the cache, and the second refreshes
			// the hits. The third decides whether a cached value is out of date: it is true only
			// when a fresh status exists for its CourseId, that status has a non-blank Revision,
			// and the two revisions differ ignoring case. For example, a fresh "B" against a
			// cached "b" keeps the entry. A blank fresh revision, or no status for the course,
			// also keeps it.
			var result = GetCachedValues(courseIdList,
				(ids) =>
				{
					StopWatchContext.MeasureGlobal("Cache miss -> reload from database");
					// Only the missed ids reach the database here, and additionalQueries and
					// onlyCoreData take effect only for these reloads, not for hits.
					return CourseRepository.GetCourseDetails(dbContext, ids, explainStatus, additionalQueries, onlyCoreData);
				},
				(hits) => // on cache hit, always reload course state even if the course details are in cache
				{
					StopWatchContext.MeasureGlobal("Cache hit -> refresh course status");
					// Passes the same status dictionary built at the start, so hits are refreshed
					// against the statuses that the revision check also used.
					CourseRepository.RefreshCourseDetailsOnCacheHit(dbContext, hits, statusByCourseId, explainStatus);
				},
				// A course entry in the cache must be refreshed in case the revision is different than the one we
				// got in the current request. Think about these case:
				// - course status is finalized on the newly fetched course status. To give the user a correct status information,
				//   this course must be reloaded from the database 
				// - additional details (this can be queried additionally) should also return the most current data available
				value => statusByCourseId.TryGetValue(value.CourseId, out var status) 
				         && !string.IsNullOrWhiteSpace(status.Revision) 
				         && !StringComparer.CurrentCultureIgnoreCase.Equals(status.Revision, value.Revision));

			// Records a global timing mark once the combined result is ready, after both the miss
			// and hit paths have run.
			StopWatchContext.MeasureGlobal("Cached-GetCourseDetails-Complete");
			return result;
		}

		public void RefreshCourseDetailsBeforeMail(IOrmLiteDbContext dbContext, IEnumerable<CourseDetails> courses, bool explainStatus, params Action<IOrmLiteDbContext, ICourseDetailsQueryContext>[] queries)
		{
			// Forwards the extra query actions unchanged; the cache is not updated with the
			// refreshed courses.
			CourseRepository.RefreshCourseDetailsBeforeMail(dbContext, courses, explainStatus, queries);
		}

		/// <summary>
		/// Also reached from GetCourseDetails for cache hits; when called directly it only forwards
		/// and does not touch the cache.
		/// </summary>
		public void RefreshCourseDetailsOnCacheHit(IOrmLiteDbContext dbContext, IEnumerable<CourseDetails> hits, Dictionary<string, CourseStatus> statusByCourseId, bool explainStatus = false)
		{
			CourseRepository.RefreshCourseDetailsOnCacheHit(dbContext, hits, statusByCourseId, explainStatus);
		}

		/// <summary>
		/// Export path: the inner result is returned unchanged, and the configured strategy decides
		/// whether its courses are written to the cache or evicted.
		/// </summary>
		public Dictionary<string, CourseDetails> GetCourseDetails(ICourseDetailsQueryContext exportContext, Action<ICourseDetailsQueryContext> additionalQueries = null)
		{
			var resultSet = CourseRepository.GetCourseDetails(exportContext, additionalQueries);

			// An empty or null result set skips the cache side effects entirely.
			if (resultSet.NotNullOrEmpty())
			{
				// Only Remove and Cache act; any other strategy value leaves the cache as it is,
				// since there is no default branch.
				switch (ConfigurationManager.Settings.ExportOptions.ExportCourseCachingStrategy)
				{
					case ExportCourseCachingStrategy.Remove:
						foreach (var course in resultSet.Values)
						{
							// Evicts each exported course so a later id-based read goes back to
							// the inner repository.
							RemoveCachedValue<CourseDetails>(course.CourseId);
						}

						break;
					case ExportCourseCachingStrategy.Cache:
						foreach (var course in resultSet.Values)
						{
							// Overwrites the cached entry with the freshly exported details, keyed
							// by CourseId.
							SetCachedValue(course.CourseId, course);
						}

						break;
				}
			}

			return resultSet;
		}

		public string GetRandomCourseId(IOrmLiteDbContext dbContext)
		{
			return CourseRepository.GetRandomCourseId(dbContext);
		}

		public string GetCourseStafferEMailByCourseId(IOrmLiteDbContext dbContext, GlobalId courseId)
		{
			return CourseRepository.GetCourseStafferEMailByCourseId(dbContext, courseId);
		}

		public List<Category> GetCategories(IOrmLiteDbContext dbContext)
		{
			return CourseRepository.GetCategories(dbContext);
		}

		// Let us do caching later within the export service if needed...
		public int GetDiffCourseIds(CourseExportContext ctx)
		{
			// Forwards directly; the export context is not cached.
			return CourseRepository.GetDiffCourseIds(ctx);
		}

		/// <summary>
		/// Still forwards to the inner repository; the attribute only marks the member as obsolete.
		/// </summary>
		[Obsolete("Try to use course Id instead.")]
		public string GetCourseId(IOrmLiteDbContext dbContext, string semester, string courseNumber)
		{
			return CourseRepository.GetCourseId(dbContext, semester, courseNumber);
		}

		public void PostProcessCourseDetails(CourseDetails course, bool explainStatus, ICustomCourseProcessor customPreProcessor, ICustomCourseProcessor customPostProcessor, ICourseStatusProcessingOptions customOptions = null)
		{
			CourseRepository.PostProcessCourseDetails(course, explainStatus, customPreProcessor, customPostProcessor, customOptions);
		}

		public CourseDetails CreateCourseRequest(IOrmLiteDbContext dbContext, CourseRequest courseRequest)
		{
			return CourseRepository.CreateCourseRequest(dbContext, courseRequest);
		}

		public List<Qualification> GetQualifications(IOrmLiteDbContext dbContext, List<GlobalId> qualificationIds)
		{
			return CourseRepository.GetQualifications(dbContext, qualificationIds);
		}

		public List<CourseDetails> ExecConditionalQuery(IOrmLiteDbContext dbContext, ConditionalCourseLookup query)
		{
			return CourseRepository.ExecConditionalQuery(dbContext, query);
		}

		public List<string> GetOrganizedCourseIds(IOrmLiteDbContext dbContext, GetOrganizedCourses request)
		{
			return CourseRepository.GetOrganizedCourseIds(dbContext, request);
		}

		public GlobalId CreateOrganizedCourse(IOrmLiteDbContext dbContext, CreateOrganizedCourse request)
		{
			// Evicts only after the inner call returns; if it throws, no entry is removed.
			var result = CourseRepository.CreateOrganizedCourse(dbContext, request);
			// Eviction uses the LocalId of the returned id.
			RemoveCachedValue<CourseDetails>(result.LocalId);

			return result;
		}

		public GlobalId UpdateOrganizedCourse(IOrmLiteDbContext dbContext, UpdateOrganizedCourse request)
		{
			var result = CourseRepository.UpdateOrganizedCourse(dbContext, request);
			RemoveCachedValue<CourseDetails>(result.LocalId);

			return result;
		}

		public void DeleteOrganizedCourse(IOrmLiteDbContext dbContext, DeleteOrganizedCourse request)
		{
			CourseRepository.DeleteOrganizedCourse(dbContext, request);
			// Delete returns nothing, so the eviction key comes from the request's CourseId
			// instead.
			RemoveCachedValue<CourseDetails>(request.CourseId.LocalId);
		}

		public CoursePlanningMailResult UpdateLecturedCourse(IOrmLiteDbContext dbContext, UpdateLecturedCourse request)
		{
			var result = CourseRepository.UpdateLecturedCourse(dbContext, request);
			// The key is taken from the CourseId on the returned mail result.
			RemoveCachedValue<CourseDetails>(result.CourseId.LocalId);

			return result;
		}

		public List<IDictionary<string, object>> GetCourseDateDetails(IOrmLiteDbContext dbContext, GetCourseDateDetails request)
		{
			return CourseRepository.GetCourseDateDetails(dbContext, request);
		}

		public List<IDictionary<string, object>> GetCourseVenueDetails(IOrmLiteDbContext dbContext, List<GlobalId> list)
		{
			return CourseRepository.GetCourseVenueDetails(dbContext, list);
		}

		public List<CourseVenueContainer> GetCourseVenues(IOrmLiteDbContext dbContext, GetCourseVenues request)
		{
			return CourseRepository.GetCourseVenues(dbContext, request);
		}

		public List<CourseDate> GetCourseDatesByIds(IOrmLiteDbContext dbContext, List<int> courseDateIds)
		{
			return CourseRepository.GetCourseDatesByIds(dbContext, courseDateIds);
		}

		public void UpdateCourseDetails(IOrmLiteDbContext dbContext, UpdateCourseDetails request)
		{
			CourseRepository.UpdateCourseDetails(dbContext, request);
		}

		public CoursePlanningState GetCoursePlanningState(IOrmLiteDbContext dbContext, GlobalId courseId)
		{
			return CourseRepository.GetCoursePlanningState(dbContext, courseId);
		}

		public void UpdateCoursePlanningState(IOrmLiteDbContext dbContext, GlobalId courseId, CoursePlanningState planningState)
		{
			CourseRepository.UpdateCoursePlanningState(dbContext, courseId, planningState);
		}

		public IDictionary<int, IDictionary<string, object>> GetCourseDateData(IOrmLiteDbContext dbContext, GlobalId courseId, int dateId = 0)
		{
			return CourseRepository.GetCourseDateData(dbContext, courseId, dateId);
		}

		public int SaveCourseDateData(IOrmLiteDbContext dbContext, int dateId, IDictionary<string, object> dateData)
		{
			return CourseRepository.SaveCourseDateData(dbContext, dateId, dateData);
		}

		public List<AttachmentTemplate> GetCourseMailFiles(IOrmLiteDbContext dbContext, List<GlobalId> courseIds)
		{
			return CourseRepository.GetCourseMailFiles(dbContext, courseIds);
		}

		public List<CourseDetails> GetCourseCandidates(IOrmLiteDbContext dbContext, SearchCourses req)
		{
			return CourseRepository.GetCourseCandidates(dbContext, req);
		}

		public void PersistBillableDateChanges(IOrmLiteDbContext dbContext, BillableCourse billableCourse)
		{
			CourseRepository.PersistBillableDateChanges(dbContext, billableCourse);
		}

		public List<LecturerAssignment> GetLecturerAssignments(IOrmLiteDbContext dbContext, List<string> lecAssignIds)
		{
			return CourseRepository.GetLecturerAssignments(dbContext, lecAssignIds);
		}

		public GlobalId CreateCooperationCourse(IOrmLiteDbContext dbContext, ImportCooperationCourse request)
		{
			return CourseRepository.CreateCooperationCourse(dbContext, request);
		}

		public CooperationParticipant GetCooperationParticipation(IOrmLiteDbContext dbContext, GlobalId courseId)
		{
			return CourseRepository.GetCooperationParticipation(dbContext, courseId);
		}

		public CooperationParticipant PublishCooperationCourse(IOrmLiteDbContext dbContext, GlobalId courseId)
		{
			return CourseRepository.PublishCooperationCourse(dbContext, courseId);
		}

		public void MarkCooperationCoursesForUpdate(IOrmLiteDbContext dbContext, List<GlobalId> courseIds)
		{
			CourseRepository.MarkCooperationCoursesForUpdate(dbContext, courseIds);
		}

		public List<GlobalId> GetUpdateableCooperationCourses(IOrmLiteDbContext dbContext)
		{
			return CourseRepository.GetUpdateableCooperationCourses(dbContext);
		}

		public void UpdateCooperationCourses(IOrmLiteDbContext dbContext, List<CourseDetails> courses)
		{
			CourseRepository.UpdateCooperationCourses(dbContext, courses);
		}

		public List<CourseOnlineAccessData> GetOnlineAccessInfos(IOrmLiteDbContext dbContext, List<CourseRegistrationContainer> courseRegistrationContainers)
		{
			return CourseRepository.GetOnlineAccessInfos(dbContext, courseRegistrationContainers);
		}

		/// <summary>
		/// Validates that all database and config settings regarding the privoria conversion coupon course are available and valid.<br />
		/// For examples the custom status has to exist if a status is specified in the import settings.
		/// </summary>
		public void ValidateConversionCouponCourse(IOrmLiteDbContext dbContext)
		{
			// Forwards validation to the inner repository; nothing is cached.
			CourseRepository.ValidateConversionCouponCourse(dbContext);
		}
	}
}

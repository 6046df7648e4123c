using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
	/// <summary>
	/// Service to handle requests for course data.
	/// </summary>
	public class CourseService : ServiceBase
	{
		/// <summary>
		/// Used when a request supplies a package size below 1.
		/// </summary>
		private const int DEFAULT_PACKAGE_SIZE = 50;

		#region Properties
		public ICourseRepository CourseRepository { get; set; }

		public IExportMessageFactory ExportMessageFactory { get; set; }

		public IGeoRepository GeoRepository { get; set; }

		public IOrganizationRepository OrganizationRepository { get; set; }
		#endregion

		#region Methods

		/// <summary>
		/// Export all course data in configured institution scope.
		/// See <see cref="FullExport"/>.
		/// </summary>
		/// <param name="request"><see cref="FullExport"/>.</param>
		/// <returns><see cref="CourseExportResponse"/>.</returns>
		[RequireDbFilter]
		public CourseExportResponse Any(FullExport request)
		{
			log.Debug("Starting full export.");

			CourseExportResponse ret;
			using (var ctx = new CourseExportContext(DbContext, ConfigurationManager.SqlTemplates, exportType: ExportType.Full, exportTargetId: ConfigurationManager.Settings.ExportOptions.ExportTarget))
			{
				ret = exportDetails(request, ctx);
				// Commit is reached only when exportDetails returns. An exception leaves the
				// context disposed without Commit.
				ctx.Commit();

				ctx.StopWatch.Measure("Commit export context", true);
				ret.ExecutionStats = ctx.StopWatch.GetResults();
			}

			State.LastFullExportStats = ret?.Stats ?? null;

			return ret;
		}

		/// <summary>
		/// Export course data that was changed since last export (diff export).
		/// The last export is restored from service-state (if provided).
		/// Otherwise the last export is taken from mq-server.
		/// </summary>
		/// <param name="request"><see cref="DiffExport"/>.</param>
		/// <returns><see cref="ExportResponseBase"/>.</returns>
		[RequireDbFilter]
		public ExportResponseBase Any(DiffExport request)
		{
			log.Debug("Starting diff export.");

			CourseExportResponse ret;
			using (var ctx = new CourseExportContext(DbContext, ConfigurationManager.SqlTemplates, exportType: ExportType.Diff, exportTargetId: ConfigurationManager.Settings.ExportOptions.ExportTarget))
			{
				ret = exportDetails(request, ctx);
				ctx.Commit();

				ctx.StopWatch.Measure("Commit export context", true);
				ret.ExecutionStats = ctx.StopWatch.GetResults();
			}

			State.LastDiffExportStats = ret?.Stats ?? null;

			return ret;
		}

		/// <summary>
		/// Export course data that was changed since last export (status export).
		/// See <see cref="DiffStatusExport"/>.
		/// </summary>
		/// <param name="request"><see cref="DiffStatusExport"/>.</param>
		/// <returns><see cref="CourseExportResponse"/>.</returns>
		[RequireDbFilter]
		public CourseExportResponse Any(DiffStatusExport request)
		{
			log.Debug("Starting status export.");

			var resp = exportDiffStatus(request);

			State.LastDiffStatusExportStatus = resp?.Stats ?? null;

			return resp;
		}

		/// <summary>
		/// This is the core export method that processes the payload and distributes it accordingly to the configured target (API and/or MQ-Server).
		/// </summary>
		/// <param name="request">A <see cref="CourseExportRequestBase"/>.</param>
		/// <param name="ctx">This <see cref="CourseExportContext"/>.</param>
		/// <returns></returns>
		private CourseExportResponse exportDetails(CourseExportRequestBase request, CourseExportContext ctx)
		{
			// If no valid package size is supplied, use default size.
			if (request.MqPackageSize < 1)
			{
				// The default is written back into the request object.
				request.MqPackageSize = DEFAULT_PACKAGE_SIZE;
			}

			// Prepare export container.
			var result = new CourseExportResponse
			{
				Username = ConfigurationManager.Settings.ExportOptions.UploadUserName,
				Password = ConfigurationManager.Settings.ExportOptions.UploadPassword,
				Stats = new CourseExportStats
				{
					Date = DateTime.Now
				},
				Type = ctx.ExportType == ExportType.Status ? ExportType.Diff : ctx.ExportType,
			};

			// Override configuration timeout to minimize lost export data when timeouts occur.
			if (ConfigurationManager.Settings.ExportOptions.ExportSqlCommandTimeout > 0)
			{
				log.DebugFormat("Overwrite command timeout during course export: {0}s => {1}s", OrmLiteConfig.CommandTimeout, ConfigurationManager.Settings.ExportOptions.ExportSqlCommandTimeout);
				// This applies to the current connection only. A configured value of 0 or less
				// keeps the current timeout.
				DbContext.Connection.CommandTimeout = ConfigurationManager.Settings.ExportOptions.ExportSqlCommandTimeout;
			}

			#region Core queries
		
			// Collect course category data.
			if (request.ExportCategories)
			{
				result.Categories = CourseRepository.GetCategories(DbContext);

				if (result.Categories.NotNullOrEmpty())
				{
					result.Stats.CategoryCount = result.Categories.Count;
				}

				log.DebugFormat("{0} category records collected", result.Stats.CategoryCount);
			}

			// Collect all course data.
			if (request.ExportCourses)
			{
				var courseList = CourseRepository.GetCourseDetails(ctx);
				result.CourseDetails = courseList.Values.ToList();

				if (result.CourseDetails.NotNullOrEmpty())
				{
					result.Stats.CourseDetailsCount = result.CourseDetails.Count;
				}

				log.DebugFormat("{0} course details records collected", result.Stats.CourseDetailsCount);
			}

			#endregion
			
			#region Process lecturers

			if (request.ExportLecturers)
			{
				log.Debug("Collect lecturer data for export.");

				// Aggregate list of lecturers from list of courses.
				// Provide a set of values per lecturer, that depending on the course
				// state (visible or not visible) in which the lecturer is active.
				using (var lecturerWatch = new StopWatchContext("Aggregate lecturers"))
				{
					// Lecturers are taken only from CourseDetails. Requesting lecturers without
					// courses in the same request yields an empty list and a count of 0.
					if (result.CourseDetails.IsNullOrEmpty())
					{
						log.Debug("CourseDetails are null! Could not extract lecturers.");

						result.Lecturers = new List<Lecturer>(0);
					}
					else
					{
						var courseList = new Dictionary<string, List<CourseDetails>>();
						var lecturerList = new Dictionary<string, Lecturer>();

						// Courses without lecturers are skipped before the inner loop.
						foreach (var course in result.CourseDetails.Where(x => !x.Lecturers.IsNullOrEmpty()))
						{
							// Eliminate lecturers that do not have an id.
							// If it does not have an id, nothing can be done on this
							// system (the connect-interface) and further processing is
							// not possible (nor desired).
							foreach (var lecturer in course.Lecturers.Where(x => !x.PersonId.IsEmpty()))
							{
								//	Courses are ordered by date. The first (latest) occurrence
								//	of lecturer sets the base data.
								if (!lecturerList.ContainsKey(lecturer.PersonId.LocalId))
								{
									// A copy, so clearing the text here and setting visibility
									// below leave the course's own entry in CourseDetails as it is.
									var exported = lecturer.CreateCopy();
									exported.CourseSpecificText = null;
									lecturerList[lecturer.PersonId.LocalId] = exported;
								}

								// A course that lists the same lecturer twice is added twice here.
								// Any, Min and Max are unaffected by that.
								if (courseList.TryGetValue(lecturer.PersonId.LocalId, out var coursesOf))
								{
									coursesOf.Add(course);
								}
								else
								{
									courseList[lecturer.PersonId.LocalId] = new List<CourseDetails>
									{
										course
									};
								}
							}
						}

						foreach (var pair in lecturerList)
						{
							// Every key in lecturerList was also added to courseList in the loop
							// above, so this lookup always finds an entry.
							if (courseList.TryGetValue(pair.Key, out var courses))
							{
								pair.Value.Visible = courses.Any(x => x.Visible);
								// Example: visible courses from 3 March and from 10 March give
								// VisibleFrom 3 March. If any visible course has no start, the
								// result is null, meaning no limit. With no visible course, Min
								// over an empty sequence of nullable dates yields null and Visible
								// is false.
								pair.Value.VisibleFrom =
									courses.Any(x => x.Visible && !x.VisibleFrom.HasValue)
										? null
										: courses.Where(x => x.Visible).Min(x => x.VisibleFrom);
								pair.Value.VisibleTo =
									courses.Any(x => x.Visible && !x.VisibleTo.HasValue)
										? null
										: courses.Where(x => x.Visible).Max(x => x.VisibleTo);
							}
						}

						result.Lecturers = lecturerList.Values.ToList();
						result.Stats.LecturerCount = lecturerList.Count;
					}

					lecturerWatch.Measure("Lecturers", true);
				}

				log.DebugFormat("{0} Lecturers collected", result.Stats.LecturerCount);
			}
			#endregion

			#region Process venues and geo data

			if (request.ExportVenues)
			{
				log.Debug("Collect venue data for export.");

				// Aggregate list of virtual venues from list of courses.
				// Provide a set of values per venue, that depending on the course
				// state (visible or not visible) in which the venue is active.
				using (var venueWatch = new StopWatchContext("Aggregate venues"))
				{
					// As with lecturers, venues are derived only from CourseDetails, so they need
					// ExportCourses in the same request.
					if (result.CourseDetails.IsNullOrEmpty())
					{
						log.Debug("CourseDetails are null! Could not extract venues.");

						result.Venues = new List<Venue>(0);
					}
					else
					{
						var courseList = new Dictionary<string, List<CourseDetails>>();
						var venueList = new Dictionary<string, Venue>();
						foreach (var course in result.CourseDetails.Where(x => !x.Venues.IsNullOrEmpty()))
						{
							// Eliminate venues that do not have an id.
							// If it does not have an id, nothing can be done on this
							// system (the connect-interface) and further processing is
							// not possible (nor desired).
							foreach (var venue in course.Venues.Where(x => !x.VenueId.IsEmpty()))
							{
								// Courses are ordered by date. The first (latest) occurrence
								// of venue sets the base data.
								if (!venueList.ContainsKey(venue.VenueId.LocalId))
								{
									// Unlike lecturers, nothing is cleared from the first venue
									// object before it is kept.
									venueList[venue.VenueId.LocalId] = venue;
								}

								if (courseList.TryGetValue(venue.VenueId.LocalId, out var coursesOf))
								{
									coursesOf.Add(course);
								}
								else
								{
									courseList[venue.VenueId.LocalId] = new List<CourseDetails>
									{
										course
									};
								}
							}
						}

						foreach (var pair in venueList)
						{
							if (courseList.TryGetValue(pair.Key, out var courses))
							{
								pair.Value.Visible = courses.Any(x => x.Visible);
								pair.Value.VisibleFrom =
									courses.Any(x => x.Visible && !x.VisibleFrom.HasValue)
										? null
										: courses.Where(x => x.Visible).Min(x => x.VisibleFrom);
								pair.Value.VisibleTo = 
									courses.Any(x => x.Visible && !x.VisibleTo.HasValue)
										? null
										: courses.Where(x => x.Visible).Max(x => x.VisibleTo);
							}
						}

						result.Venues = venueList.Values.ToList();
						result.Stats.VenueCount = venueList.Count;
					}

					venueWatch.Measure("AllVenues", true);
				}

				log.DebugFormat("{0} Venues collected", result.Stats.VenueCount);
			}

			if (request.AddGeoData)
			{
				log.Debug("Send geo coding requests.");

				using (var geoWatch = new StopWatchContext("Add geo location data."))
				{
					var geoResult = GeoRepository.Locate(DbContext, result.Venues, ConfigurationManager.Institution);

					geoWatch.Measure("Collect geo information from database.", true);

					// Without ToMqServer, the geo result is computed but not sent anywhere.
					if (request.ToMqServer && (geoResult != null))
					{
						if (ExportMessageFactory == null)
						{
							throw new Exception("MQ-Server not configured. Could not export data.");
						}

						// Supply access credentials for migration of api response.
						geoResult.Username = result.Username;
						geoResult.Password = result.Password;

						using (var eProducer = ExportMessageFactory.CreateProducer())
						{
							eProducer.Publish(string.Empty, "locate", geoResult);
						}

						geoWatch.Measure("Send geo coding requests for missing information to API.", true);
					}
				}

				log.Debug("Geo locations requests sent to api.");
			}

			#endregion

			#region Process organizations

			if (request.ExportOrganizations)
			{
				if (!ConfigurationManager.Settings.ExportOptions.EnableOrganizationsExport)
				{
					log.Warn("Collect organizations was requested, but is disabled by configuration.");
				}
				else
				{
					log.Debug("Collect organizations data for export.");

					using (var organizationWatch = new StopWatchContext("Collect organizations"))
					{
						result.Organizations = OrganizationRepository.All(ctx);

						if (result.Organizations.NotNullOrEmpty())
						{
							result.Stats.OrganizationsCount = result.Organizations.Count;
						}

						organizationWatch.Measure("AllOrganizationIds", true);
					}

					log.DebugFormat("{0} organizations collected", result.Stats.OrganizationsCount);
				}
			}

			#endregion

			ctx.StopWatch.Measure("Remaining queries", true);

			string successMessage = null;

			// When nothing was collected, no queues are created and nothing is sent, not even the
			// final message.
			if (request.ToMqServer && (result.Stats.GetTotalCount() > 0))
			{
				// Prepare messaging factory for exchange.
				if (ExportMessageFactory == null)
				{
					throw new Exception("MQ-Server not configured. Could not export data.");
				}

				// Kept for a retry, as each attempt removes them from the result below.
				var categories = result.Categories;
				var courseDetails = result.CourseDetails;
				var courseStatuses = result.CourseStatuses;
				var lecturers = result.Lecturers;
				var venues = result.Venues;

				// Create a function that can be tested multiple times
				// when a communication error occurs.
				bool fOperation()
				{
					result.Categories = categories;
					result.CourseDetails = courseDetails;
					result.CourseStatuses = courseStatuses;
					result.Lecturers = lecturers;
					result.Venues = venues;

					// Create a new producer for each attempt to connect to the
					// configured MQ-Server.
					using var producer = ExportMessageFactory.CreateProducer();
					// Each attempt creates fresh temporary queues, so the queue names in the final
					// message differ between attempts.
					result.DataQueueName = producer.CreateTempQueue(true);
					result.CommQueueName = producer.CreateTempQueue(true);

					// Create data packages.
					foreach (var msg in SplitExport(result, request.MqPackageSize))
					{
						// Publish data in package to temporary input queue.
						producer.Publish(string.Empty, result.DataQueueName, msg, true);
					}

					// Remove large object data from message, to avoid copying it
					// in next export response.
					result.Categories = null;
					result.CourseDetails = null;
					result.CourseStatuses = null;
					result.Lecturers = null;
					result.Venues = null;

					// Publish final message.
					producer.Publish(string.Empty, "mq:ExportResponseV2.inq", result);
					ctx.StopWatch.Measure("Upload", true);

					// We always listen for a response, that is returned
					// after a publish operation.
					try
					{
						// This waits up to 300000 ms (5 minutes) for the API reply on the comm
						// queue. A null reply leaves ApiResponse unset without raising an error.
						var response = producer.Receive<CourseImportApiResponse>(result.CommQueueName, 300000, request.CancellationToken);
						if (response != null)
						{
							result.ApiResponse = response;
							log.DebugFormat("Course-Export processed by API: {0}", response.ToJson());
						}
					}
					catch (TimeoutException e)
					{
						log.Warn("Timeout (API did not respond in time)");
						// The timeout is rethrown with its cause, so the failure still leaves
						// fOperation.
						throw new TimeoutException("Timeout (API did not respond in time)", e);
					}
					finally
					{
						ctx.StopWatch.Measure("API", true);
					}

					return true;
				}

				// Do operation with retry, when connection is broken
				FuncHelper.TryAndCatchWhile(fOperation, 3, "Error while uploading course data.");
			}

			log.Debug("#####################");
			log.Debug("Export-Stats:");
			log.DebugFormat("Categories: {0}", result.Stats.CategoryCount);
			log.DebugFormat("Courses: {0}", result.Stats.CourseDetailsCount);
			log.DebugFormat("Lectures: {0}", result.Stats.LecturerCount);
			log.DebugFormat("Venues: {0}", result.Stats.VenueCount);
			log.DebugFormat("Organizations: {0}", result.Stats.OrganizationsCount);
			log.Debug("#####################");

			var successMessageBuilder = $"Export successfull."
				+ $"\r\n{result.Stats.CategoryCount} Categories"
				+ $"\r\n{result.Stats.CourseDetailsCount} Courses"
				+ $"\r\n{result.Stats.LecturerCount} Lecturers"
				+ $"\r\n{result.Stats.VenueCount} Venues"
				+ $"\r\n{result.Stats.OrganizationsCount} Organizations"
				+ $"\r\n{successMessage}";
			result.ResponseStatus = new ResponseStatus { ErrorCode = "200", Message = successMessageBuilder };

			// The upload user and password are removed from the response returned to the caller.
			// Each package already sent carried its own copy.
			result.Username = null;
			result.Password = null;

			// When sending to the MQ server, the data lists are dropped from the returned
			// response. Otherwise the caller receives them in full.
			if (request.ToMqServer)
			{
				result.Categories = null;
				result.CourseDetails = null;
				result.CourseStatuses = null;
				result.Lecturers = null;
				result.Venues = null;
			}

			return result;
		}

		private CourseExportResponse exportDiffStatus(DiffStatusExport request)
		{
			CourseExportResponse ret = null;

			// If no valid package size is supplied, use default size.
			if (request.MqPackageSize < 1)
			{
				request.MqPackageSize = DEFAULT_PACKAGE_SIZE;
			}

			using (var ctx = new CourseExportContext(DbContext, ConfigurationManager.SqlTemplates, exportType: ExportType.Status, exportTargetId: ConfigurationManager.Settings.ExportOptions.ExportTarget))
			{
				// The return value is discarded. Only its effect on ctx can reach the export that
				// follows.
				CourseRepository.GetDiffCourseIds(ctx);

				var de = new DiffExport
				{
					Culture = request.Culture,
					CancellationToken = request.CancellationToken,
					MqPackageSize = request.MqPackageSize,
					ToMqServer = request.ToMqServer,
					ExportCourses = true,
					ExportCategories = false,
					ExportLecturers = false,
					ExportVenues = false
				};

				ret = exportDetails(de, ctx);
				// Unlike the full and diff exports, stats are taken here before Commit, so commit
				// time is not included.
				ret.ExecutionStats = ctx.StopWatch.GetResults();

				ctx.Commit();
			}

			return ret;
		}

		/// <summary>
		/// Slice a export response into pieces.
		/// Each slice is send independantly to the configured export target(s).
		/// </summary>
		/// <typeparam name="T">A type of a class, that derives from CourseExportResponse.</typeparam>
		/// <param name="resp">An export response.</param>
		/// <param name="mqPackageSize">The size of each slice.</param>
		/// <returns>A list of exports (slices of the export).</returns>
		private IEnumerable<T> SplitExport<T>(T resp, int mqPackageSize) where T : CourseExportResponse, new()
		{
			var counter = 0;

			// SplitExport is an iterator, so these assignments to resp run only once enumeration
			// starts. The final summary message relies on ExportId, ExportSize and Date, so it
			// must be published after the package loop has fully run.
			resp.ExportSize = resp.ComputeNumberOfChucks(mqPackageSize);
			resp.ExportId = Guid.NewGuid().ToString();
			resp.Date = DateTime.Now;

			// An ExportSize of 0 yields no package at all.
			if (resp.ExportSize > 0)
			{
				// Package order is fixed: categories, lecturers, venues, course details, course
				// statuses, organizations. All categories go into one package regardless of
				// mqPackageSize.
				if (resp.Categories.NotNullOrEmpty())
				{
					// Index is pre-incremented, so packages are numbered from 1. Every package
					// carries the credentials, ExportId and ExportSize.
					yield return new T
					{
						Username = ConfigurationManager.Settings.ExportOptions.UploadUserName,
						Password = ConfigurationManager.Settings.ExportOptions.UploadPassword,
						Type = resp.Type,
						Date = DateTime.Now,
						ExportId = resp.ExportId,
						Index = ++counter,
						ExportSize = resp.ExportSize,
						Categories = resp.Categories
					};
				}

				if (resp.Lecturers.NotNullOrEmpty())
				{
					foreach (var chunk in resp.Lecturers.SplitIntoChunks(mqPackageSize))
					{
						yield return new T
						{
							Username = ConfigurationManager.Settings.ExportOptions.UploadUserName,
							Password = ConfigurationManager.Settings.ExportOptions.UploadPassword,
							Type = resp.Type,
							Date = DateTime.Now,
							ExportId = resp.ExportId,
							Index = ++counter,
							ExportSize = resp.ExportSize,
							Lecturers = chunk
						};
					}
				}

				if (resp.Venues.NotNullOrEmpty())
				{
					foreach (var chunk in resp.Venues.SplitIntoChunks(mqPackageSize))
					{
						yield return new T
						{
							Username = ConfigurationManager.Settings.ExportOptions.UploadUserName,
							Password = ConfigurationManager.Settings.ExportOptions.UploadPassword,
							Type = resp.Type,
							Date = DateTime.Now,
							ExportId = resp.ExportId,
							Index = ++counter,
							ExportSize = resp.ExportSize,
							Venues = chunk
						};
					}
				}

				if (resp.CourseDetails.NotNullOrEmpty())
				{
					foreach (var chunk in resp.CourseDetails.SplitIntoChunks(mqPackageSize))
					{
						yield return new T
						{
							Username = ConfigurationManager.Settings.ExportOptions.UploadUserName,
							Password = ConfigurationManager.Settings.ExportOptions.UploadPassword,
							Type = resp.Type,
							Date = DateTime.Now,
							ExportId = resp.ExportId,
							Index = ++counter,
							ExportSize = resp.ExportSize,
							CourseDetails = chunk
						};
					}
				}

				if (resp.CourseStatuses.NotNullOrEmpty())
				{
					foreach (var chunk in resp.CourseStatuses.SplitIntoChunks(mqPackageSize))
					{
						yield return new T
						{
							Username = ConfigurationManager.Settings.ExportOptions.UploadUserName,
							Password = ConfigurationManager.Settings.ExportOptions.UploadPassword,
							Type = resp.Type,
							Date = DateTime.Now,
							ExportId = resp.ExportId,
							Index = ++counter,
							ExportSize = resp.ExportSize,
							CourseStatuses = chunk
						};
					}
				}

				if (resp.Organizations.NotNullOrEmpty())
				{
					foreach (var chunk in resp.Organizations.SplitIntoChunks(mqPackageSize))
					{
						yield return new T
						{
							Username = ConfigurationManager.Settings.ExportOptions.UploadUserName,
							Password = ConfigurationManager.Settings.ExportOptions.UploadPassword,
							Type = resp.Type,
							Date = DateTime.Now,
							ExportId = resp.ExportId,
							Index = ++counter,
							ExportSize = resp.ExportSize,
							Organizations = chunk
						};
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Get course details for specific course.
		/// </summary>
		/// <param name="request"><see cref="GetCourseDetails"/>.</param>
		/// <returns></returns>
		[RequireDbFilter]
		public GetCourseDetailsResponse Any(GetCourseDetails request)
		{
			// The checks run in order: a course id wins over semester and number, which in turn
			// win over a list of ids.
			if (!request.CourseId.IsEmpty())
			{
				var courses = CourseRepository.GetCourseDetails(DbContext, new List<string> { request.CourseId.LocalId }, request.ExplainStatus);
				return new GetCourseDetailsResponse
				{
					CourseList = courses
				};
			}

			if (!string.IsNullOrEmpty(request.Semester) && !string.IsNullOrEmpty(request.CourseNumber))
			{
				// Retrieve courseId by semester and nr.
				var courseId = CourseRepository.GetCourseId(DbContext, request.Semester, request.CourseNumber);
				// The id from the lookup is passed on as it is, without a check for an empty
				// result.
				var courses = CourseRepository.GetCourseDetails(DbContext, new List<string> { courseId }, request.ExplainStatus);
				return new GetCourseDetailsResponse
				{
					CourseList = courses
				};
			}

			if (request.CourseIdList.NotNullOrEmpty())
			{
				var courses = CourseRepository.GetCourseDetails(DbContext, request.CourseIdList, request.ExplainStatus);
				return new GetCourseDetailsResponse
				{
					CourseList = courses
				};
			}

			throw new ArgumentException("Provide either single course id or list of course ids or semester and course number.");
		}

		[RequireDbFilter]
		public GetRandomCourseIdResponse Any(GetRandomCourseId request)
		{
			var courseId = CourseRepository.GetRandomCourseId(DbContext);
			if (string.IsNullOrEmpty(courseId))
			{
				throw new Exception("Could not retrieve random course id.");
			}
			return new GetRandomCourseIdResponse
			{
				CourseId = State.GlobalizeCourseId(courseId)
			};
		}

		[RequireDbFilter]
		public GetRandomCourseDetailsResponse Any(GetRandomCourseDetails request)
		{
			var courseId = CourseRepository.GetRandomCourseId(DbContext);
			if (string.IsNullOrEmpty(courseId))
			{
				throw new Exception("Could not retrieve random course id.");
			}
			// ExplainStatus is always requested here. FirstOrDefault yields null if no details
			// came back.
			var cd = CourseRepository.GetCourseDetails(DbContext, new[] { courseId }, true);
			return new GetRandomCourseDetailsResponse
			{
				CourseDetails = cd.FirstOrDefault()
			};
		}

		[RequireDbFilter]
		public ConditionalCourseLookupResponse Any(ConditionalCourseLookup request)
		{
			// Execute a dynamic query based on Request parameter.
			var courseDetails = CourseRepository.ExecConditionalQuery(DbContext, request);
			return new ConditionalCourseLookupResponse
			{
				CourseDetails = courseDetails
			};
		}

		[RequireDbFilter]
		public VenueDetailLocatingImportResponse Any(VenueDetailLocatingImport request)
		{
			if (!request.ApiResponse.Success)
			{
				throw new Exception(request.ApiResponse.Message);
			}

			var allResults = new GeoMapQuestResponse();

			allResults.Results = new List<GeoMapQuestResponse.Result>();

			// Results from all JSON responses are concatenated in response order.
			foreach (var result in request.GeoResponseJsons.Select(x => x.FromJson<GeoMapQuestResponse>()))
			{
				foreach (var result1 in result.Results)
				{
					allResults.Results.Add(result1);
				}
			}

			// The total must equal the number of sorted venue hashes. Otherwise nothing is
			// processed.
			if (allResults.Results.Count != request.VenueHashesSorted.Count)
			{
				throw new Exception($"Counts do not match. GeoResp.Result.Count:{allResults.Results.Count} VenueHashesSorted.Count:{request.VenueHashesSorted.Count}");
			}

			GeoRepository.ProcessLocatedVenues(DbContext, allResults, request.VenueHashesSorted, request.Venues);

			return new VenueDetailLocatingImportResponse();
		}

		[RequireDbFilter]
		public GetCourseDateDetailsResponse Any(GetCourseDateDetails request)
		{
			if ((request.Size == null) || (request.Size.Value < 1))
			{
				// A missing or non-positive size becomes 5000.
				request.Size = 5000;
			}

			if (request.Tags.IsNullOrEmpty())
			{
				// An empty tag filter, like an empty venue filter below, is replaced by a single
				// "-1" entry rather than passed as an empty list.
				request.Tags = new List<string> { "-1" };
			}

			if (request.VenueIds.IsNullOrEmpty())
			{
				request.VenueIds = new List<GlobalId> { new GlobalId(null, null, -1) };
			}

			// The range rule applies only when both dates are present. A span over 32 days, such
			// as 32.5, is rejected; a missing date is caught below.
			if ((request.From.HasRealValue()) && (request.To.HasRealValue()))
			{
				if ((request.To.Value - request.From.Value).TotalDays > 32)
				{
					throw new ArgumentOutOfRangeException("Zeitraum darf nicht mehr als 31 Tage betragen.");
				}
			}

			if ((!request.From.HasRealValue()) || (!request.To.HasRealValue()))
			{
				throw new cyvivanConnectArgumentMissingException("From/To", "Start und/oder Ende Datum fehlt.");
			}

			var resp = new GetCourseDateDetailsResponse();

			resp.Dates = CourseRepository.GetCourseDateDetails(DbContext, request);
			
			// This runs before the venue ids are gathered, so the filter below sees the values
			// that GlobalizeIds left in VenueId.
			GlobalizeIds(resp.Dates);

			if (request.IncludeVenueDetails && (!resp.Dates.IsNullOrEmpty()))
			{
				var ids = resp.Dates.Where(d =>
					d.ContainsKey("VenueId") && (d["VenueId"] != null) && (d["VenueId"] is GlobalId))
					.Select(d => (GlobalId)d["VenueId"]).Distinct().ToList();
				resp.Venues = CourseRepository.GetCourseVenueDetails(DbContext, ids);
				GlobalizeIds(resp.Venues);
			}

			return resp;
		}

		[RequireDbFilter]
		public GetCourseVenuesResponse Any(GetCourseVenues request)
		{
			if (request.Tags.IsNullOrEmpty())
			{
				request.Tags = new List<string> { "-1" };
			}

			if ((request.From.HasRealValue()) && (request.To.HasRealValue()))
			{
				if ((request.To.Value - request.From.Value).TotalDays > 32)
				{
					throw new cyvivanConnectArgumentException("Zeitraum darf nicht mehr als 31 Tage betragen.");
				}
			}

			if ((!request.From.HasRealValue()) || (!request.To.HasRealValue()))
			{
				throw new cyvivanConnectArgumentMissingException("From/To", "Start und/oder Ende Datum fehlt.");
			}

			var resp = new GetCourseVenuesResponse();

			resp.Venues = CourseRepository.GetCourseVenues(DbContext, request);

			if (!resp.Venues.IsNullOrEmpty())
			{
				// The cast list is new, but its dictionaries are the ones in resp.Venues, so the
				// ids are rewritten in the response itself. A Venue that is not an IDictionary
				// throws InvalidCastException.
				GlobalizeIds(resp.Venues.Select(v => (IDictionary<string, object>)v.Venue).ToList());
			}

			return resp;
		}		
		#region Service Routines

		private void GlobalizeIds(List<IDictionary<string, object>> list)
		{
			if (list.IsNullOrEmpty())
			{
				return;
			}
			// Null entries are skipped. Each id key present with a non-null value is replaced in
			// place by the globalized form of its string value.
			foreach (var item in list.Where(i => i != null))
			{
				if (item.ContainsKey("DateId") && item["DateId"] != null)
					item["DateId"] = State.GlobalizeId(GlobalId.DatesType, item["DateId"].ToString());
				if (item.ContainsKey("VenueId") && item["VenueId"] != null)
					item["VenueId"] = State.GlobalizeId(GlobalId.VenuesType, item["VenueId"].ToString());
				if (item.ContainsKey("CourseId") && item["CourseId"] != null)
					item["CourseId"] = State.GlobalizeId(GlobalId.CourseType, item["CourseId"].ToString());
				if (item.ContainsKey("LecturerId") && item["LecturerId"] != null)
					item["LecturerId"] = State.GlobalizeId(GlobalId.LecturerType, item["LecturerId"].ToString());
			}
		}

		#endregion
	}
}

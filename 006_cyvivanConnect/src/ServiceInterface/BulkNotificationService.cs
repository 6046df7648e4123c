/*
 * Turns the rows of a configured SQL query into queued mails or push notifications and reports the
 * outcome of each row. The request's filters and parameters form a where clause that is applied to
 * the template, the resulting rows may be capped, and the courses they name are loaded once for
 * all rows. Each row becomes its own context, may be rejected by a validation script, and is sent
 * by push when it carries an endpoint and by mail otherwise. A failing row is recorded without
 * stopping the job, and a protocol mail summarizes the run unless NoBulkLog is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
	/// <summary>
	/// Runs a bulk notification job (<see cref="SendBulkMails" />): each row of the job's SQL
	/// template (folder BulkNotifications, with the job's filters and parameters) becomes a
	/// <see cref="DynamicMailContext" /> that is queued as a mail to its MailTo column, or as a push
	/// notification when the row names a push subscription (see <see cref="PushNotificationService" />).
	/// </summary>
	public class BulkNotificationService : ServiceBase
	{
		/// <summary>
		/// Column names a row uses for its recipient, its course and the id stored with the queued
		/// message.
		/// </summary>
		public const string MAIL_TO_KEY = "MailTo";
		public const string COURSE_ID_KEY = "CourseId";
		public const string DATA_CONTEXT_ID_KEY = "DataContextId";

		public IDataProvider DataProvider { get; set; }
		public IAsyncEmailSender AsyncEmailService { get; set; }
		public IDataContextRepository DataContextRepository { get; set; }
		public ICourseRepository CourseRepository { get; set; }

		[RequireDbFilter]
		public SendBulkMailsResponse Any(SendBulkMails request)
		{
			request.ThrowIfNull(nameof(request));
			request.SqlTemplate.ThrowIfNullOrEmpty(nameof(request.SqlTemplate));
			request.MailTemplate.ThrowIfNullOrEmpty(nameof(request.MailTemplate));

			var query = ConfigurationManager.SqlTemplates.GetQuery(SqlTemplateNames.BulkNotifications.Folder, request.SqlTemplate);
			// A template that is missing or contains only whitespace throws before any query runs.
			if (query == null || query.Statement.IsNullOrEmptyAfterTrim())
				throw new ArgumentException($"SQL template '{request.SqlTemplate}' for bulk job '{request.Name}' not found.");

			var whereClause = DataProvider.CreateWhereClauseBuilder()
				.AddVars(ConfigurationManager.SqlTemplates.GetVariables())
				.AddFilters(request.SqlFilters)
				.AddParams(request.SqlParams)
				.Build();
			var script = whereClause.Eval(query.Statement, false);
			// Null rows returned by the query are dropped before the limit is applied.
			var rows = DbContext.DynamicQuery(script.Sql, script.Args).Where(r => r != null).ToList();

			var testOptions = request.TestRun ? request.TestRunOptions : null;
			// In a test run, the test limit wins when it is set; otherwise the request limit
			// applies. With 200 rows and a limit of 5, only the first 5 are used, while a null or
			// non-positive limit keeps all rows.
			var limit = testOptions?.Limit ?? request.Limit;
			if (limit > 0)
				rows = rows.Take(limit.Value).ToList();

			var courses = LoadCourses(rows);
			var culture = request.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture;
			// One batch id ties together the push notifications of this run.
			var batchId = Guid.NewGuid().ToString();
			var response = new SendBulkMailsResponse();
			var details = new List<BulkResponseDetails>();

			foreach (var row in rows)
			{
				var ctx = CreateContext(row, request, testOptions, courses);
				var detail = new BulkResponseDetails
				{
					DataContextId = ctx.DataContextId,
					DataContextDescription = GetString(row, COURSE_ID_KEY),
					Recipient = ctx.MailTo
				};
				// The detail is added before sending, so rows skipped by validation or failing
				// later still appear in the protocol.
				details.Add(detail);

				try
				{
					if (!request.ValidationScript.IsNullOrEmptyAfterTrim())
					{
						var validation = DataContextRepository.ValidateDynamicMailContext(DbContext, ctx, request.ValidationScript);
						// A row that fails validation gets the reason as its note and counts
						// neither as sent nor as an error.
						if (validation != null && !validation.Valid)
						{
							detail.Note = validation.Reason;
							continue;
						}
					}

					var pushEndpoint = GetString(ctx.Data, PushNotificationService.ENDPOINT_KEY);
					// A push endpoint takes precedence over MailTo.
					if (!pushEndpoint.IsNullOrEmptyAfterTrim())
					{
						detail.Recipient = pushEndpoint;
						AsyncEmailService.SendAsync(new SendPushNotification
						{
							TemplateName = request.MailTemplate,
							Culture = culture,
							DataContext = ctx,
							DataContextType = typeof(DynamicMailContext),
							DataContextId = ctx.DataContextId,
							BatchId = batchId
						});
					}
					else if (!ctx.MailTo.IsNullOrEmptyAfterTrim())
					{
						AsyncEmailService.SendAsync(new SendEmail
						{
							TemplateName = request.MailTemplate,
							Culture = culture,
							DataContext = ctx,
							DataContextType = typeof(DynamicMailContext),
							DataContextId = ctx.DataContextId,
							UseBulkSender = true
						});
					}
					else
					{
						// Thrown so that the catch below records the row as an error, like any
						// other send failure.
						throw new ArgumentException($"Row without recipient ({MAIL_TO_KEY}).");
					}

					response.Count++;
				}
				catch (Exception ex)
				{
					log.Warn($"Bulk job '{request.Name}': notification for data context {ctx.DataContextId} not sent.", ex);
					detail.Error = true;
					detail.Note = ex.Message;
					response.Errors++;
				}
			}

			log.Info($"Bulk job '{request.Name}' queued {response.Count} notification(s), {response.Errors} error(s).");

			if (!request.NoBulkLog)
				SendBulkLog(request, culture, response, details);

			return response;
		}

		/// <summary>
		/// The courses the rows name in their CourseId column, by id.
		/// </summary>
		private Dictionary<string, CourseDetails> LoadCourses(List<IDictionary<string, object>> rows)
		{
			// Blank ids are ignored and duplicates removed, so each course is loaded only once.
			var courseIds = rows.Select(r => GetString(r, COURSE_ID_KEY)).Where(id => !id.IsNullOrEmptyAfterTrim()).Distinct().ToList();
			if (courseIds.Count == 0 || CourseRepository == null)
				return new Dictionary<string, CourseDetails>();

			return CourseRepository.GetCourseDetails(DbContext, courseIds, false)
				.ToSafeDictionary(c => c.CourseId);
		}

		/// <summary>
		/// The value under the key as text; null when the key is missing or the value is null.
		/// </summary>
		internal static string GetString(IDictionary<string, object> data, string key)
		{
			return data != null && data.TryGetValue(key, out var value) ? value?.ToString() : null;
		}

		private DynamicMailContext CreateContext(IDictionary<string, object> row, SendBulkMails request, BulkTestRunOptions testOptions, Dictionary<string, CourseDetails> courses)
		{
			var ctx = new DynamicMailContext
			{
				Institution = ConfigurationManager.Institution
			};

			// Row columns are copied first, so a row value wins over an additional context entry
			// with the same key.
			foreach (var entry in row)
				ctx.Data[entry.Key] = entry.Value;

			foreach (var entry in request.AdditionalMailContext.Safe())
			{
				if (!ctx.Data.ContainsKey(entry.Key))
					ctx.Data[entry.Key] = entry.Value;
			}

			ctx.MailTo = GetString(ctx.Data, MAIL_TO_KEY);
			// A missing or non-numeric id leaves the data context id at 0.
			long.TryParse(GetString(ctx.Data, DATA_CONTEXT_ID_KEY), out var dataContextId);
			ctx.DataContextId = dataContextId;

			var courseId = GetString(ctx.Data, COURSE_ID_KEY);
			if (courseId != null && courses.TryGetValue(courseId, out var course))
				ctx.Course = course;

			// A test run sends everything to the test recipient instead.
			if (testOptions != null)
			{
				if (!testOptions.MailTo.IsNullOrEmptyAfterTrim())
					ctx.MailTo = testOptions.MailTo;

				if (!testOptions.PushEndpointUrl.IsNullOrEmptyAfterTrim())
				{
					// The test endpoint and its keys replace the row's own, so every push goes to
					// the test subscription.
					ctx.Data[PushNotificationService.ENDPOINT_KEY] = testOptions.PushEndpointUrl;
					ctx.Data[PushNotificationService.PUBLIC_KEY_KEY] = testOptions.PushPublicKey;
					ctx.Data[PushNotificationService.AUTH_KEY] = testOptions.PushAuth;
				}
			}

			return ctx;
		}

		/// <summary>
		/// Mails the job's protocol (template bulk_log.tmpl) to the administrators.
		/// </summary>
		private void SendBulkLog(SendBulkMails request, string culture, SendBulkMailsResponse response, List<BulkResponseDetails> details)
		{
			var logContext = new DynamicMailContext
			{
				Institution = ConfigurationManager.Institution
			};
			logContext.Data["Name"] = request.Name;
			// The description is the request's text form with the job name filled in.
			logContext.Data["Description"] = request.ToString().Fmt(request.Name);
			logContext.Data["TestRun"] = request.TestRun;
			logContext.Data["Count"] = response.Count;
			logContext.Data["Errors"] = response.Errors;
			logContext.Data["Details"] = details;

			NotificationManager.Notify("success.bulk.log", new SendEmail
			{
				TemplateName = MailTemplateNames.BulkLogTemplate,
				Culture = culture,
				DataContext = logContext,
				DataContextType = typeof(DynamicMailContext)
			});
		}
	}
}

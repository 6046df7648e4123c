/*
 * Runs one waiting-list notification pass per request. It merges the SQL template variables, runs
 * an optional preparation statement and reads the candidates. For each candidate it loads a mail
 * context, skips contexts without data and courses that are not bookable, queues a mail and, if a
 * persist statement exists, records the candidate. Counts and per-step timings go into the
 * response.
 */
using System;
using System.Collections.Generic;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface.WaitList
{
	/// <summary>
	/// Mails the waiting-list candidates of courses that have free places again
	/// (<see cref="WaitingListNotificationsDiff" />), through the SQL templates of the folder
	/// WaitingListNotifications (with the global variables, ExportTarget and the request's variables):
	/// PrepareCandidatesDiff prepares the diff, GetCandidates lists the candidates not notified yet
	/// (OrderId of ITEM_ORDERS, local CourseId), PersistCandidatesDiff records a notified candidate
	/// (parameters @OrderId, @CourseId), so each candidate gets one mail (booking_upgrade_wl_notification.tmpl).
	/// </summary>
	public class WaitingListNotificationService : ServiceBase
	{
		public IAsyncEmailSender AsyncEmailService { get; set; }
		public IDataContextRepository DataContextRepository { get; set; }

		/// <summary>
		/// Row shape of the GetCandidates query; columns are mapped by name to OrderId and
		/// CourseId.
		/// </summary>
		private class Candidate
		{
			public long OrderId { get; set; }
			public string CourseId { get; set; }
		}

		[RequireDbFilter]
		public WaitingListNotificationsDiffResponse Any(WaitingListNotificationsDiff request)
		{
			var templates = ConfigurationManager.SqlTemplates;
			// Precedence from lowest to highest is global SQL variables, the folder's variables,
			// ExportTarget, then the request's variables; keys are case-insensitive.
			var variables = new Dictionary<string, object>(templates.GetVariables(), StringComparer.OrdinalIgnoreCase);
			foreach (var variable in templates.GetVariables(SqlTemplateNames.WaitingListNotifications.Folder))
				variables[variable.Key] = variable.Value;
			variables[SqlTemplateNames.Variables.EXPORT_TARGET_VAR] = ConfigurationManager.Settings.ExportOptions.ExportTarget;
			foreach (var variable in request.Variables.Safe())
				variables[variable.Key] = variable.Value;

			string GetSql(string name)
			{
				var statement = templates.GetQuery(SqlTemplateNames.WaitingListNotifications.Folder, name).Statement;
				// A blank statement gives null; otherwise it is expanded by Eval and then by
				// Velocity, both with the same variables.
				return statement.IsNullOrEmptyAfterTrim() ? null : variables.EvalVelocity(variables.Eval(statement));
			}

			var response = new WaitingListNotificationsDiffResponse();
			using (var stopWatch = new StopWatchContext("WaitingListNotificationsDiff"))
			{
				var prepare = GetSql(SqlTemplateNames.WaitingListNotifications.PreDiff);
				// The preparation statement is optional and runs before the candidates are read,
				// so the query sees its changes.
				if (prepare != null)
					DbContext.Connection.ExecuteNonQuery(prepare);
				stopWatch.Measure(SqlTemplateNames.WaitingListNotifications.PreDiff);

				var candidates = DbContext.Connection.SqlList<Candidate>(GetSql(SqlTemplateNames.WaitingListNotifications.GetCandidates));
				response.CandidateCount = candidates.Count;
				stopWatch.Measure(SqlTemplateNames.WaitingListNotifications.GetCandidates);

				// Built once before the loop; when it is null, notified candidates are not
				// recorded.
				var persist = GetSql(SqlTemplateNames.WaitingListNotifications.PostDiff);
				foreach (var candidate in candidates)
				{
					WaitingListNotificationContext ctx;
					try
					{
						// The local CourseId is globalized before the lookup and before it is put
						// into the URL.
						var courseId = State.GlobalizeCourseId(candidate.CourseId);
						ctx = DataContextRepository.GetWaitingListUpgradeContext(DbContext, new WaitingListNotificationContext
						{
							CourseId = courseId,
							// The base URL of the notifications with the course that has a free place.
							Url = ConfigurationManager.Settings.NotificationOptions.WaitingListNotificationUrl.AddQueryParam2("courseId", courseId.ToString()),
							Order = new InternalOrder { Id = candidate.OrderId },
						});
					}
					catch (Exception ex)
					{
						// A failing lookup counts as an empty data context rather than stopping
						// the pass for the other candidates.
						log.Warn($"Waiting list notification of order {candidate.OrderId} has no data context: {ex.Message}", ex);
						ctx = null;
					}

					if (ctx?.OrderDetail == null || ctx.MailTo.IsNullOrEmptyAfterTrim())
					{
						response.EmptyDatacontextCount++;
						continue;
					}
					// Candidates whose course is not generally bookable get no mail and are not
					// recorded.
					if (!ctx.OrderDetail.Course.IsBookableGenerally())
					{
						response.NotBookableCount++;
						continue;
					}

					// Culture falls back to the configured default when the order has none.
					AsyncEmailService.SendAsync(new SendEmail
					{
						TemplateName = MailTemplateNames.UpgradeWlNotification,
						Culture = ctx.Order.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
						DataContext = ctx,
						DataContextType = typeof(WaitingListNotificationContext),
						DataContextId = ctx.Order.Id,
					});
					// Recording binds the local CourseId as read from the query, not the
					// globalized one.
					if (persist != null)
						DbContext.Connection.ExecuteNonQuery(persist, new { candidate.OrderId, candidate.CourseId });
					// Counts queued mails only; skipped candidates are counted in the other
					// totals.
					response.MailCount++;
				}
				stopWatch.Measure(SqlTemplateNames.WaitingListNotifications.PostDiff);

				log.Info($"Waiting list: {response.CandidateCount} candidate(s), {response.MailCount} mail(s), {response.NotBookableCount} not bookable, {response.EmptyDatacontextCount} without data.");
				response.Stats = stopWatch.GetResults();
			}
			return response;
		}
	}
}

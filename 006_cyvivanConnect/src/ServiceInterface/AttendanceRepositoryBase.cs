/*
 * Builds the attendance sheet of one course from SQL templates looked up in ConfigurationManager
 * under the "Attendances" section, each run on the caller's OrmLite connection with the course's
 * LocalId. GetCourseAttendances fills the response in order: course dates, attendees, attendance
 * details grouped by date, then present and absent reasons. It returns a partial response early
 * when dates or attendees come back empty, or when the attendee template is missing. A missing
 * template for any other step skips only that step. Saving is left to subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using ServiceStack.Data;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;

namespace cyvivan.Connect.ServiceInterface
{
	/// <summary>
	/// CourseRepository and ConfigurationManager are used without null checks, so both must be set
	/// before GetCourseAttendances is called.
	/// </summary>
	public abstract class AttendanceRepositoryBase : IAttendanceRepository
	{
		#region Autowired Dependencies

		public ICourseRepository CourseRepository { get; set; }

		#endregion

		#region Properties

		public cyvivanConnectState State { get; set; }

		public IConfigurationManager ConfigurationManager { get; set; }

		#endregion

		#region Methods

		public virtual GetCourseAttendancesResponse GetCourseAttendances(IOrmLiteDbContext dbContext, GlobalId courseId)
		{
			var response = new GetCourseAttendancesResponse { CourseId = courseId };
			CourseRepository.GetCourseDetails(dbContext, courseId.LocalId, false);

			// get course dates
			var commandDates = ConfigurationManager.SqlTemplates.GetQuery("Attendances", "CourseDates");
			if (commandDates != null && !commandDates.Statement.IsNullOrEmpty())
			{
				var courseDates = dbContext.Connection.Select<CourseDate>(commandDates.Statement, new { courseId.LocalId });
				// Returns with only CourseId set, so no attendees, attendances or reasons are
				// loaded.
				if (courseDates.IsNullOrEmpty()) return response;
				response.CourseDates = courseDates;
			}

			// get course attendees
			var commandAttendees = ConfigurationManager.SqlTemplates.GetQuery("Attendances", "Attendees");
			if (commandAttendees != null && !commandAttendees.Statement.IsNullOrEmpty())
			{
				var courseAttendees = dbContext.Connection.Select<CourseAttendee>(commandAttendees.Statement, new { courseId.LocalId });
				if (courseAttendees.IsNullOrEmpty()) return response;

				// append a counter to the last name of persons registered more than once
				foreach (var attendee in courseAttendees.GroupBy(a => a.PersonId).Where(g => g.Count() > 1))
				{
					// Example: a person with registrations 7 and 4 gets "Name (1)" on registration
					// 4 and "Name (2)" on registration 7, so the rows stay distinct after the name
					// sort below.
					var i = 1;
					foreach (var person in attendee.OrderBy(a => a.InternalRegistrationId))
					{
						person.LastName += $@" ({i})";
						i++;
					}
				}

				response.Attendees = courseAttendees
					.OrderBy(a => a.LastName)
					.ThenBy(a => a.FirstName)
					.ToList();
			}
			else return response;

			var attendances = new List<Attendance>();
			// get course attendances
			var command = ConfigurationManager.SqlTemplates.GetQuery("Attendances", "AttendanceDetails");
			if (command != null && !command.Statement.IsNullOrEmpty())
			{
				attendances = dbContext.Connection.Select<Attendance>(command.Statement, new { courseId.LocalId });
			}
			if (!attendances.IsNullOrEmpty())
			{
				// Rows of type Default keep their loaded Present value. Every other row gets
				// Present true only when its type is AttendanceType.Present.
				attendances
					.Where(ca => ca.AttendanceType != AttendanceType.Default)
					.ToList()
					.ForEach(ca => { ca.Present = ca.AttendanceType == AttendanceType.Present; });

				response.Attendances = new Dictionary<int, CourseDateAttendances>();
				foreach (var dateAttendances in attendances.GroupBy(a => a.CourseDateId))
				{
					var courseDateAttendances = new CourseDateAttendances
					{
						CourseId = courseId,
						CourseDateId = dateAttendances.Key,
						AttendanceDetails = dateAttendances.ToDictionary(a => a.InternalRegistrationId),
						Readonly = false
					};
					response.Attendances.Add(dateAttendances.Key, courseDateAttendances);
				}
			}

			// Present reasons
			var commandPresentReasons = ConfigurationManager.SqlTemplates.GetQuery("Attendances", "PresentReasons");
			if (commandPresentReasons != null && !commandPresentReasons.Statement.IsNullOrEmpty())
			{
				response.PresentReasons = dbContext.Connection.Select<AttendanceReason>(commandPresentReasons.Statement);
			}

			// Absent reasons
			var commandAbsentReasons = ConfigurationManager.SqlTemplates.GetQuery("Attendances", "AbsentReasons");
			if (commandAbsentReasons != null && !commandAbsentReasons.Statement.IsNullOrEmpty())
			{
				response.AbsentReasons = dbContext.Connection.Select<AttendanceReason>(commandAbsentReasons.Statement);
			}

			return response;
		}

		/// <summary>
		/// Each concrete repository decides how one date's attendance is written.
		/// </summary>
		public abstract void SaveCourseAttendance(IOrmLiteDbContext DbContext, ServiceModel.CourseDateAttendances attendance);

		#endregion
	}
}

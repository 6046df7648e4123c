using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
	/// <summary>
	/// Moodle course access: attendees whose e-mail is already another record's user name cannot
	/// get a Moodle login of their own and enrol themselves with the course's self-enrollment
	/// token instead.
	/// </summary>
	public class MoodleHelper
	{
		public IConfigurationManager ConfigurationManager { get; set; }

		/// <summary>
		/// Sets the self-enrollment token (SQL template Attendances/MoodleSelfEnrollmentToken,
		/// parameter courseId) on each course that has an attendee with a disputed user name.
		/// </summary>
		public void GetSelfEnrollmentTokens(IOrmLiteDbContext dbContext, GetCourseAttendeesResponse response)
		{
			var query = ConfigurationManager.SqlTemplates.GetQuery(SqlTemplateNames.Attendances.Folder, SqlTemplateNames.Attendances.MoodleSelfEnrollmentToken);
			if (query == null || query.Statement.IsNullOrEmptyAfterTrim())
				return;

			var disputed = response.AttendeeData.Safe()
				.Where(p => p.UsernameDisputed.GetValueOrDefault())
				.Select(p => p.Id)
				.ToList();

			foreach (var container in response.AttendeeContainers.Safe().Where(c => c.Attendees.Safe().Any(a => disputed.Contains(a.Id))))
			{
				container.MoodleSelfEnrollmentToken = dbContext.Connection.Scalar<string>(query.Statement, new { courseId = container.CourseId.LocalId });
			}
		}
	}
}

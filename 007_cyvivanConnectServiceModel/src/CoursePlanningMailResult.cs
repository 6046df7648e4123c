/*
 * Holds the mail content for course planning. Header, body, recipient and course id are
 * serialized, while CanNotifyLecturer and FilePath have no DataMember and stay out of DataContract
 * serialization.
 */
using System.Net.Mail;
using System.Runtime.Serialization;

#pragma warning disable 1591

namespace cyvivan.Connect.ServiceModel
{
	[DataContract]
	public class CoursePlanningMailResult
	{
		[DataMember]
		public string Header { get; set; }

		[DataMember]
		public string Body { get; set; }

		[DataMember]
		public string HpmMailTo { get; set; }

		[DataMember]
		public GlobalId CourseId { get; set; }

		public bool CanNotifyLecturer { get; set; }

		public string FilePath { get; set; }
	}
}

/*
 * Declares the queued request that submits a lecturer's update to a course, with the course
 * details, a note and the lecturer's answer to the offer, and the response that returns the
 * resulting course details.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;
#pragma warning disable 1591

namespace cyvivan.Connect.ServiceModel
{
	[Api("Update course of lecturer")]
	[DataContract]
	[MqRequest("etc")]
	public class UpdateLecturedCourse : AuthenticatedRequest<UpdateLecturedCourseResponse>
	{
		[DataMember]
		[ApiMember(Name = "Course", IsRequired = true, Description = "Course", DataType = "CourseDetails")]
		public CourseDetails Course { get; set; }

		[DataMember]
		[ApiMember(Name = "Note", IsRequired = true, Description = "Note of lecturer", DataType = "String")]
		public String Note { get; set; }

		/// <summary>
		/// Nullable despite IsRequired, so an omitted answer arrives as null rather than false.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "OfferAccepted", IsRequired = true, Description = "OfferAccepted", DataType = "Boolean")]
		public bool? OfferAccepted { get; set; }
}

	[DataContract]
	public class UpdateLecturedCourseResponse : ResponseBase
	{
		[DataMember]
		public CourseDetails Course { get; set; }
	}
}

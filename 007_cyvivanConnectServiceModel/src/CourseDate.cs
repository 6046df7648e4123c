/*
 * Describes one scheduled date of a course as a data contract, with its times, venue, lecturer and
 * group. CourseId is excluded from the contract. GetCoopHashCode hashes the timing alone.
 */
using System;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
	[DataContract]
	public class CourseDate : ICourseReference , IHasSortIndex
	{
		[DataMember]
		public int Id { get; set; }

		[IgnoreDataMember]
		public string CourseId { get; set; }

		[DataMember]
		public int SortIndex { get; set; }

		[DataMember]
		public DateTime? StartDate { get; set; }

		[DataMember]
		public DateTime? EndDate { get; set; }

		[DataMember]
		public DateTime? StartTime { get; set; }

		[DataMember]
		public DateTime? EndTime { get; set; }

		[DataMember]
		public int DayOfWeek { get; set; }

		[DataMember]
		public int BreakTime { get; set; }

		[DataMember]
		public string Note { get; set; }

		[DataMember]
		public GlobalId VenueId { get; set; }

		[DataMember]
		public string VenueDescription { get; set; }

		[DataMember]
		public GlobalId LecturerId { get; set; }

		[DataMember]
		public string Lecturer { get; set; }

		[DataMember]
		public string GroupId { get; set; }

		[DataMember]
		public DbChangeAction DbChangeAction { get; set; }

		// Attendance export of the Privoria plug-in (AttendanceRepository.GetAttendances); not part of the data contract.
		public int? LocationId { get; set; }
		public int? RoomId { get; set; }
		public int? Minutes { get; set; }
		public bool MinutesSpecified { get; set; }
		public bool StartDateSpecified { get; set; }

		/// <summary>
		/// Combines only StartDate, EndDate, StartTime, EndTime and BreakTime, so two dates that
		/// differ only in venue, lecturer, note or id hash alike. It starts from 17 * 23 = 391,
		/// adds the StartDate hash, multiplies by 23, adds the next field's hash, and so on. A
		/// missing date is replaced by DateTime.MinValue, so null and an explicit MinValue
		/// contribute the same value.
		/// </summary>
		public int GetCoopHashCode()
		{
			return (((((((((17 * 23)
						  + (StartDate.HasValue ? StartDate : DateTime.MinValue).GetHashCode()) * 23)
						+ (EndDate.HasValue ? EndDate : DateTime.MinValue).GetHashCode()) * 23)
					  + (StartTime.HasValue ? StartTime : DateTime.MinValue).GetHashCode()) * 23)
					+ (EndTime.HasValue ? EndTime : DateTime.MinValue).GetHashCode()) * 23)
				+ BreakTime.GetHashCode();
		}

		public override string ToString()
		{
			return $"Date:{StartDate}-{EndDate}";
		}
	}
}

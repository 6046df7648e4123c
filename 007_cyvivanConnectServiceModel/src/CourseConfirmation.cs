using System;
using System.Collections.Generic;

namespace cyvivan.Connect.ServiceModel
{
	/// <summary>
	/// Which course dates the confirmation query of a category covers: from/to (day) and whether courses already
	/// confirmed are listed too.
	/// </summary>
	public class ConfirmationQueryFilter
	{
		public DateTime? From { get; set; }
		public DateTime? To { get; set; }
		public bool ShowAll { get; set; }
	}

	/// <summary>
	/// The confirmation of a course (Privoria ConfirmationRepository.GetCategoryConfirmations): its dates in the
	/// filtered range and the attendees whose attendance is to be confirmed.
	/// </summary>
	public class CourseConfirmation
	{
		public int CourseId { get; set; }
		public bool Confirmed { get; set; }
		public List<DateTime> Dates { get; set; }
		public List<Person> Attendees { get; set; }
	}
}

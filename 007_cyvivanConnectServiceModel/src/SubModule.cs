namespace cyvivan.Connect.ServiceModel
{
	using System.Collections.Generic;

	public class SubModule : ISubModule
	{
		/// <summary>
		/// The hash combines the course hashes in order with factor 23, so the same courses in a
		/// different order hash differently. Null or empty Courses give 0.
		/// </summary>
		public override int GetHashCode()
		{
			// Es geht nicht um wirklich eindeutigkeit sondern nur um ein besseres
			// Zufallelement beim Vergleich von gleichen SubModulen.
			var hash = 0;
			if (Courses.IsNullOrEmpty() == false)
			{
				foreach (var course in Courses)
				{
					// In the default unchecked context, overflow wraps silently instead of
					// throwing.
					hash = (hash * 23) + course.GetHashCode();
				}
			}
			return hash;
		}

		public string SubModuleId { get; set; }

		public string SubModuleName { get; set; }

		public int? SubModulePickMin { get; set; }

		public int? SubModulePickMax { get; set; }

		public List<CourseDetails> Courses { get; set; }
	}
}

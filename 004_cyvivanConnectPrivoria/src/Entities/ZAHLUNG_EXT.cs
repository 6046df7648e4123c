/*
 * Maps rows that link a required zahlung_id to an optional drittanbieter_id.
 */
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.Privoria.Entities
{
	public class ZAHLUNG_EXT
	{
		[Required]
		public int zahlung_id { get; set; }
		public int? drittanbieter_id { get; set; }
	}
}

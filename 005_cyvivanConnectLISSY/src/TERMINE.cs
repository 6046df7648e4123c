/*
 * OrmLite mapping for dbo.TERMINE, keyed by column ID through Id. START and END are nullable
 * dates, stored next to a block of META_ columns.
 */
using System;

using ServiceStack;
using ServiceStack.Model;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
	[Schema("dbo")]
	public class TERMINE
		: IHasId<Int32>
	{
		[Alias("ID")]
		[Required]
		public Int32 Id { get; set; }

		/// <summary>
		/// SID is the only required column besides the key and ROWID.
		/// </summary>
		[Required]
		public Int32 SID { get; set; }
		public Int16? DBK { get; set; }
		public DateTime? START { get; set; }
		public DateTime? END { get; set; }
		public String INFO { get; set; }
		public Int32? INTERNAL { get; set; }
		public Int32? PAUSE { get; set; }
		[Required]
		public Guid ROWID { get; set; }
		public String META_Art { get; set; }
		/// <summary>
		/// The META_ times come in three Von/Bis/Pause slots. Von and Bis are strings, unlike START
		/// and END, so they are stored exactly as given.
		/// </summary>
		public String META_Von1 { get; set; }
		public String META_Bis1 { get; set; }
		public Int32? META_Pause1 { get; set; }
		public String META_Von2 { get; set; }
		public String META_Bis2 { get; set; }
		public Int32? META_Pause2 { get; set; }
		public String META_Von3 { get; set; }
		public String META_Bis3 { get; set; }
		public Int32? META_Pause3 { get; set; }
		public DateTime? META_BereichBis { get; set; }
		/// <summary>
		/// There is one text column for each weekday, from META_Montag to META_Sonntag.
		/// </summary>
		public String META_Montag { get; set; }
		public String META_Dienstag { get; set; }
		public String META_Mittwoch { get; set; }
		public String META_Donnerstag { get; set; }
		public String META_Freitag { get; set; }
		public String META_Samstag { get; set; }
		public String META_Sonntag { get; set; }
		public String META_Wdh { get; set; }
		public String META_Rhytmus { get; set; }
		public Int32? META_AnzahlWdh { get; set; }
		public String META_Ganztaegig { get; set; }
		public String META_Info { get; set; }
		public Int32? REF_ID { get; set; }
		public Int32? log_id { get; set; }

	}
}

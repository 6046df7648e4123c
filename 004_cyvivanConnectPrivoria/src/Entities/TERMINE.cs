/*
 * Maps a row of the TERMINE table, mostly strings, nullable dates and nullable numbers. DATUM,
 * VORLAGE and VORLUHR are separate nullable DateTime columns.
 */
using System;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.Privoria.Entities
{
	public class TERMINE: IHasModifiedDate
	{
		/// <summary>
		/// There is no AutoIncrement or Sequence here, so an insert uses whatever ID the caller
		/// set. Left untouched, that ID is 0.
		/// </summary>
		[Required]
		[PrimaryKey]
		public int ID { get; set; }
		public String NR { get; set; }
		public String TYP { get; set; }
		public DateTime? DATUM { get; set; }
		public DateTime? VORLAGE { get; set; }
		public DateTime? VORLUHR { get; set; }
		public String TEXT { get; set; }
		public String WER { get; set; }
		public String ART { get; set; }
		public String INFO { get; set; }
		public DateTime? LOESCHEN { get; set; }
		public String ERLEDIGT { get; set; }
		public String ADRESSE { get; set; }
		public String TNORT { get; set; }
		public String NACHR_ART { get; set; }
		public String PRIVAT { get; set; }
		public String WIEDERRHYTHMUS { get; set; }
		public DateTime? WIEDERHOLUNGBIS { get; set; }
		public String Kurskopie { get; set; }
		public String Bezugsdat { get; set; }
		public int? Offset { get; set; }
		public int? Woher { get; set; }
		public String Mitarbeiter { get; set; }
		public String ansprechpartner { get; set; }
		public int? ansprechid { get; set; }
		public String letzterdruckvon { get; set; }
		public DateTime? letzterdruckam { get; set; }
		[Required]
		public String todo { get; set; }
		[Required]
		public String frist { get; set; }
		public String BEARBEITER { get; set; }
		public DateTime? BEARBDATUM { get; set; }
		public String ErstelltVon { get; set; }
	}
}

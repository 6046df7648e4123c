/*
 * Maps a row of bank account and mandate columns for a record identified by typ and nr, with lfd
 * as a further nullable number. The id is generated on insert from the Oracle sequence. Each row
 * carries both creation and edit stamps.
 */
using System;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.Privoria.Entities
{
	public class STAMMBV: IHasCreatedDate, IHasModifiedDate
	{
        /// <summary>
        /// The Sequence attribute below repeats this literal instead of using the constant, so the
        /// two stay equal only if both are edited together.
        /// </summary>
        public const string ORACLE_PK_SEQUENCE_NAME = "SEQ_AUTO_STAMMBV";
        [AutoIncrement]
		[PrimaryKey]
		[Sequence("SEQ_AUTO_STAMMBV")]
		public int id { get; set; }
		public string typ { get; set; }
		public int? nr { get; set; }
		public String blz { get; set; }
		public String konto { get; set; }
		public String bankbez { get; set; }
		public String iban { get; set; }
		public String bic { get; set; }
		public int? lfd { get; set; }
		public String ls_jn { get; set; }
		public DateTime? ls_von { get; set; }
		public DateTime? ls_bis { get; set; }
		public String bemerkung { get; set; }
		public String inhaber { get; set; }
		public String filter { get; set; }
		public String sepa { get; set; }
		public String mandatbem { get; set; }
		public String mandatid { get; set; }
		public String mandatvon { get; set; }
		public DateTime? mandatam { get; set; }
		public DateTime? ERSTELLTAM { get; set; }
		public String ERSTELLTVON { get; set; }
		public String BEARBEITER { get; set; }
		public DateTime? BEARBDATUM { get; set; }
	}
}

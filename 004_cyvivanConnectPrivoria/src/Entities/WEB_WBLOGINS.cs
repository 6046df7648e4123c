/*
 * Maps one web account row holding login, contact, bank and date columns. On insert, id is filled
 * from the SEQ_AUTO_WEB_WBLOGINS sequence.
 */
using System;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.Privoria.Entities
{
	public class WEB_WBLOGINS
	{
		[AutoIncrement]
		[PrimaryKey]
		[Sequence("SEQ_AUTO_WEB_WBLOGINS")]
		public int id { get; set; }
		public String login { get; set; }
		public String password { get; set; }
		public int? tnr { get; set; }
		public String name { get; set; }
		public String vorname { get; set; }
		public String name_titel { get; set; }
		public String strasse { get; set; }
		public String ort { get; set; }
		public String geschlecht { get; set; }
		public String bankbez { get; set; }
		public String blz { get; set; }
		public String kontonr { get; set; }
		public String kontoinh { get; set; }
		public String bic { get; set; }
		public String iban { get; set; }
		public String newsl_erlaubt { get; set; }
		public String newsl_bemerk { get; set; }
		public DateTime? gebdatum { get; set; }
		public String gebjahr { get; set; }
		public int? erm_grund { get; set; }
		public String bemerkung { get; set; }
		public String beruf { get; set; }
		public String nurplz { get; set; }
		public String nurort { get; set; }
		public String nurhausnr { get; set; }
		public String nurstrasse { get; set; }
		/// <summary>
		/// salt has its own column beside password, with pw_geaendert as a separate date. This
		/// class only carries these values and computes nothing from them.
		/// </summary>
		public String salt { get; set; }
		public DateTime? pw_geaendert { get; set; }
		public String tel { get; set; }
		public String tel2 { get; set; }
		public String fax { get; set; }
		public String mobil { get; set; }
		public String email { get; set; }
		public DateTime? gueltig_von { get; set; }
		public DateTime? gueltig_bis { get; set; }
		public DateTime? sepa_mandatam { get; set; }
		public String item_secret { get; set; }
		public DateTime? item_expiredate { get; set; }
		/// <summary>
		/// item_verifiedMail is nullable, so it has three states: true, false, and null when unset.
		/// </summary>
		public bool? item_verifiedMail { get; set; }
		/// <summary>
		/// item_komm_id is a non-nullable long, unlike the nullable numbers above, so a new
		/// instance holds 0 and OrmLite maps it to a column that cannot take null.
		/// </summary>
		public long item_komm_id { get; set; }
	}
}

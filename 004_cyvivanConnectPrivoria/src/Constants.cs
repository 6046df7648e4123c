/*
 * Single-letter and short codes stored in database fields, grouped by topic in nested classes,
 * plus two fixed dates. MappingHelpers converts OwnerType to the DocType codes and back. Any value
 * outside Course, Lecturer and Attendee throws NotImplementedException in either direction.
 */
using System;
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
	public class Constants
	{
        /// <summary>
        /// These flag letters overlap with codes in the nested classes, such as "F" and "W". A code
        /// is only unique within its own group.
        /// </summary>
        public const string JA = "J";
        public const string NEIN = "N";
        public const string WAHR = "W";
        public const string TRUE = "T";
        public const string FALSE = "F";

        /// <summary>
        /// BankdatenExtensions.NotExpired treats a ls_bis equal to this date the same as having no
        /// date at all.
        /// </summary>
        public static DateTime MINDATE = new DateTime(1899, 12, 30);

        public static DateTime PENDING_DISCOUNT_EXPIRY = new DateTime(1999, 12, 31);

        public class Gender
        {
            public const string MALE = "M";
            /// <summary>
            /// FEMALE "W" and COMPANY "F" reuse the letters of WAHR and FALSE. Compare them only
            /// against fields of the same kind.
            /// </summary>
            public const string FEMALE = "W";
            public const string COMPANY = "F";

            public const string NON_BINARY = "D";

            // unset
            public const string NOT_SPECIFIED = "O";
        }

		public class StammdatenTyp
		{
			public const string TEILNEHMER = "T";
			public const string ANSPRECHPARTNER  = "P";
			public const string DOZENT = "D";
			public const string ADRESSE = "A";
		}

		public class KommunikationsTyp
		{
			public const string TELEFON  = "T";
			public const string FAX = "F";
			public const string MOBIL = "M";
			public const string EMAIL = "E";
            public const string WEB_LOGIN = "I";
            public const string WEB = "W";
		}

		public class KommunikationsBezeichnung
		{
			public const string TELEFON  = "Telefon";
			public const string DIENSTLICH = "Dienstlich";
			public const string MOBIL = "Mobiltel";
			public const string EMAIL = "E-Mail";
			public const string FAX = "Fax";
            public const string WEB_LOGIN = "Web-Login";
		}

		public class AnmeldeStatus
		{
			public const string Angemeldet = "A";
			public const string Warteliste = "W";
			public const string Interessenteliste = "I";
			public const string Storno = "S";
			public const string Reservierung = "P";
		}

		public class WebFlags
		{
			/// <summary>
			/// Every value except Leer is a distinct power of two, so flags combine bitwise. For
			/// example, NormaleAnmeldung | Firmenanmeldung = 10.
			/// </summary>
			public const int Leer = 0;
			public const int NichtFreigegeben = 1;
			public const int NormaleAnmeldung = 2;
			public const int ElternKind = 4;
			public const int Firmenanmeldung = 8;
			public const int MehrfachAnmeldung = 16;
			public const int Paaranmeldung = 32;
		}

		public class WebinarTyp
		{
			/// <summary>
			/// NichtDefiniert and Unbekannt are both the empty string, so a stored value cannot
			/// tell them apart.
			/// </summary>
			public const string NichtDefiniert = "";

			public const string Unbekannt = "";
			public const string Praesenz = "P";
			public const string Online = "O";
			public const string OnlineOld = "W";
			public const string Hybrid = "H";
			public const string Blended = "B";
			public const string SelfLearning = "S";
		}

		public class DocType
		{
			public const string Lecturer = "D_D";
			public const string Course   = "D_K";
			public const string Attendee = "D_T";
		}

		public static class PlanungKuerzel
		{
			public const string FreigabeFuerDoz = "anDoz";
			public const string DozRueckmeldung = "vonDoz";

			public const string PlanungAbgeschlossen = "PlanungOK";
		}
	}



	public static class MappingHelpers
	{
		/// <summary>
		/// Payer, Unknown and any other value fall through to the throwing default.
		/// </summary>
		public static string ToDatDocType(this OwnerType ownerType)
		{
			switch(ownerType)
			{
				case OwnerType.Course:   return Constants.DocType.Course;
				case OwnerType.Lecturer: return Constants.DocType.Lecturer;
				case OwnerType.Attendee: return Constants.DocType.Attendee;

				// NOTE: to avoid introducing code duplications, most business code needs to support these, too!
				case OwnerType.Payer: 
				case OwnerType.Unknown:
				default: throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Matching is exact and case-sensitive. A null or unlisted string reaches default and
		/// throws.
		/// </summary>
		public static OwnerType ToOwnerType(string ownerType)
		{
			switch(ownerType)
			{
				case Constants.DocType.Course:   return OwnerType.Course;
				case Constants.DocType.Lecturer: return OwnerType.Lecturer;
				case Constants.DocType.Attendee: return OwnerType.Attendee;
				default: throw new NotImplementedException();
			}
		}
	}
}

/*
 * Loads settings, lookup tables and relation ids from the database and keeps them in memory so
 * later callers can skip repeated queries. Some values go through the base class's keyed
 * GetCachedValue. Others sit in instance fields with their own timestamp and are reloaded once
 * that timestamp is more than an hour old. The relation lookup also inserts any missing
 * HLBEZIEHUNG rows, so reading a relation id can write to the database. Attendance reason codes
 * are resolved from configuration first, then from a database table, then from built-in defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.Logging;
using ServiceStack.OrmLite;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
	public class GlobalInfos : CachedRepositoryBase
	{
		private static ILog log = LogManager.GetLogger(typeof(GlobalInfos));
		static readonly object syncLock = new object();
		/// <summary>
		/// One hour. Each timestamp below starts at DateTime.MinValue, so MinValue plus one hour is
		/// always in the past and the first access always loads.
		/// </summary>
		private static TimeSpan UpdateInterval = new TimeSpan(1, 0, 0);

		public IDbContextFactory DbContextFactory { get; set; }
		public DbRecoveryHelper DbRecoveryHelper { get; set; }

		private DateTime lastAgeGroupUpdate = DateTime.MinValue;
		private List<ALTERSKL> ageGroups = new List<ALTERSKL>();
		private DateTime lastGenderInfosUpdate = DateTime.MinValue;
		private List<GESCHL> genderInfos = new List<GESCHL>();
		private DateTime lastDiscountEvalCourseStartUpdate = DateTime.MinValue;
		/// <summary>
		/// One timestamp shared by all four relation id properties: reading any one of them
		/// refreshes all four ids together through loadRelations.
		/// </summary>
		private DateTime lastRelationUpdate = DateTime.MinValue;
		private DateTime LastAttReasonUpdate = DateTime.MinValue;

		private const string HL_GRUNDSYS_KEY = "#HL_GRUNDSYS#";
		private const string GRUNDSYS_KEY = "#GRUNDSYS#";
		private const string HL_GRUNDSYS_SEPA_KEY = "#HL_GRUNDSYS_SEPA#";
		private const string HL_KOMMUNIKATION_KEY = "#HL_KOMMUNIKATION#";

		/// <summary>
		/// Filled only by the query in GetDiscountEvalUseCourseStart and kept until its timestamp
		/// expires.
		/// </summary>
		private bool discountEvalCourseStart;
		/// <summary>
		/// These ids stay 0 until loadRelations has run once.
		/// </summary>
		private int linkedPersonRelationId;
		private int billingRelationId;
		private int accountHolderRelationId;
		private int _parentChildRelationId;

		/// <summary>
		/// Only the Name1 constants are used to look up existing rows. The parent-child relation is
		/// matched by its type instead.
		/// </summary>
		private const int LinkedPersonRelationType = 1;
		private const string LinkedPersonRelationName1 = "Sub-Teilnehmer";
		private const string LinkedPersonRelationName2 = "Haupt-Teilnehmer";
		private const int BillingPersonRelationType = 6;
		private const string BillingPersonRelationName1 = "Zahlungspflichtiger";
		private const string BillingPersonRelationName2 = "Teilnehmer";
		private const int AccountHolderRelationType = 6;
		private const string AccountHolderRelationName1 = "Kontoinhaber";
		private const string AccountHolderRelationName2 = "Teilnehmer";
		private const int ParentChildRelationType = 2;
		private const string ParentChildRelationName1 = "Elternteil";
		private const string ParentChildRelationName2 = "Kind";

		public int LinkedPersonRelationId
		{
			get
			{
				// The timestamp is written only after loadRelations returns. If the load throws,
				// the next read tries again.
				if (this.lastRelationUpdate + UpdateInterval < DateTime.Now)
				{
					this.loadRelations();
					this.lastRelationUpdate = DateTime.Now;
				}

				return this.linkedPersonRelationId;
			}
		}

		public int BillingRelationId
		{
			get
			{
				if ((this.lastRelationUpdate + UpdateInterval) < DateTime.Now)
				{
					this.loadRelations();
					this.lastRelationUpdate = DateTime.Now;
				}

				return this.billingRelationId;
			}
		}

		public int AccountHolderRelationId
		{
			get
			{
				if ((this.lastRelationUpdate + UpdateInterval) < DateTime.Now)
				{
					this.loadRelations();
					this.lastRelationUpdate = DateTime.Now;
				}

				return accountHolderRelationId;
			}
		}

		public int ParentChildRelationId
		{
			get
			{
				if ((this.lastRelationUpdate + UpdateInterval) < DateTime.Now)
				{
					this.loadRelations();
					this.lastRelationUpdate = DateTime.Now;
				}

				return _parentChildRelationId;
			}
			// Private so that only loadRelations can set it.
			private set { _parentChildRelationId = value; }
		}

		/// <summary>
		/// Null until the first read of AttendanceReasonsFromDb triggers UpdateAttendanceReasons.
		/// </summary>
		private Dictionary<AttendanceType, string> _attReasonDic;

		private Dictionary<AttendanceType, string> AttendanceReasonsFromDb
		{
			get
			{
				// The getter calls UpdateAttendanceReasons, which writes the new dictionary back
				// through the setter. The timestamp is set only after that call.
				if ((this.LastAttReasonUpdate + UpdateInterval) < DateTime.Now)
				{
					this.UpdateAttendanceReasons();
					this.LastAttReasonUpdate = DateTime.Now;
				}

				return _attReasonDic;
			}
			set { _attReasonDic = value; }
		}

		/// <summary>
		/// Every loader opens its own context in a using block, so no connection is held between
		/// calls.
		/// </summary>
		private IOrmLiteDbContext OpenDbContext()
		{
			return this.DbContextFactory.CreateDbContext(true);
		}

		public GRUNDSYS BaseGRUNDSYS
		{
			get
			{
				// Stored under GRUNDSYS_KEY, so the query in loadBaseGRUNDSYS runs only when the
				// base class has no value for that key.
				return this.GetCachedValue(GRUNDSYS_KEY, () =>
				{
					return this.loadBaseGRUNDSYS();
				});
			}
		}

		private GRUNDSYS loadBaseGRUNDSYS()
		{
			using (var db = OpenDbContext())
			{
				// Reads one GRUNDSYS row through an empty select on that table.
				return db.Connection.Single(db.Connection.From<GRUNDSYS>().Select());
			}
		}




		/// <summary>
		/// A typed view of key/value rows from HLGRUNDSYS. Each property matches one value of the
		/// feld column.
		/// </summary>
		public class HlGrundSysContainer
		{
			public string LSMandatTNPrae { get; set; }
			public string LSMandatTNPost { get; set; }
			public int LSMandatTNStellen { get; set; }

			// Gutschein.
			public bool Gutschein_CodeGrossbuchstaben { get; set; }
			public bool Gutschein_CodeKleinbuchstaben { get; set; }
			public int Gutschein_CodeLaenge { get; set; }
			public bool Gutschein_CodeZiffern { get; set; }
			public int Gutschein_Gueltig { get; set; }
			public bool Gutschein_GuthabenErlaubt { get; set; }
			public string Gutschein_GutscheinKurs { get; set; }
			public string Gutschein_Kostenstelle { get; set; }
			public string Gutschein_Jahresende { get; set; }
			public string Gutschein_Kto { get; set; }
			public int Gutschein_NummerLaenge { get; set; }
			public int Gutschein_NummerStart { get; set; }
			public int Gutschein_NummerTrennung { get; set; }
			public bool Gutschein_TeilzahlungErlaubt { get; set; }
			public string BelegNrRchgPrae { get; internal set; }
			public string BelegNrRchgSuff { get; internal set; }
		}

		public HlGrundSysContainer GrundSys
		{
			get
			{
				// Cached under HL_GRUNDSYS_SEPA_KEY. The result of loadHlGrundsys is reused for as
				// long as the base class keeps that entry.
				return this.GetCachedValue(HL_GRUNDSYS_SEPA_KEY, () => { return this.loadHlGrundsys(); });
			}
		}

		private HlGrundSysContainer loadHlGrundsys()
		{
			using (var db = OpenDbContext())
			{
				// Lade aus der Tabelle.
				var tmp = db.Connection.Select((HLGRUNDSYS x) => x.feld.Contains("LSMandat") || x.feld.Contains("Gutschein") || x.feld.Contains("BelegNrRchg")).ToSafeDictionary((x) => x.feld);

				// Each property is read with Extract using the row's key name. The second argument
				// is the value used when the key is absent, e.g. Gutschein_CodeLaenge gives 6 and
				// LSMandatTNStellen gives 4. The stellen value is passed through ToInt before use.
				return new HlGrundSysContainer
				{
					LSMandatTNPrae = tmp.Extract("LSMandatTNPrae", ""),
					LSMandatTNPost = tmp.Extract("LSMandatTNPost", ""),
					LSMandatTNStellen = tmp.Extract("LSMandatTNStellen", s => s.ToInt(), 4),


					BelegNrRchgPrae = tmp.Extract("BelegNrRchgPrae", ""),
					BelegNrRchgSuff = tmp.Extract("BelegNrRchgSuff", ""),

					// Gutschein.
					Gutschein_CodeGrossbuchstaben = tmp.Extract("Gutschein_CodeGrossbuchstaben", true),
					Gutschein_CodeKleinbuchstaben = tmp.Extract("Gutschein_CodeKleinbuchstaben", false),
					Gutschein_CodeLaenge = tmp.Extract("Gutschein_CodeLaenge", 6),
					Gutschein_CodeZiffern = tmp.Extract("Gutschein_CodeZiffern", true),
					Gutschein_Gueltig = tmp.Extract("Gutschein_Gueltig", 36),
					Gutschein_Jahresende = tmp.Extract("Gutschein_Jahresende", "F"),
					Gutschein_GuthabenErlaubt = tmp.Extract("Gutschein_GuthabenErlaubt", true),
					Gutschein_GutscheinKurs = tmp.Extract("Gutschein_GutscheinKurs", "GUTSCHEIN"),
					Gutschein_Kostenstelle = tmp.Extract("Gutschein_Kostenstelle", "KST_GS"),
					Gutschein_Kto = tmp.Extract("Gutschein_Kto", "KTO_GS"),
					Gutschein_NummerLaenge = tmp.Extract("Gutschein_NummerLaenge", 9),
					Gutschein_NummerStart = tmp.Extract("Gutschein_NummerStart", 1000),
					Gutschein_NummerTrennung = tmp.Extract("Gutschein_NummerTrennung", 2),
					Gutschein_TeilzahlungErlaubt = tmp.Extract("Gutschein_TeilzahlungErlaubt", false),
				};
			}
		}

		/// <summary>
		/// Display names for contact channels, one per kind, with two slots for phone.
		/// </summary>
		public class CommunicationLabels
		{
			public string Email { get; set; }
			public string Phone1 { get; set; }
			public string Phone2 { get; set; }
			public string Mobile { get; set; }
			public string Fax { get; set; }
			public string Web { get; set; }
		}

		public CommunicationLabels CommLabels
		{
			get
			{
				return this.GetCachedValue(HL_KOMMUNIKATION_KEY, () =>
				{
					var result = new CommunicationLabels();
					using (var db = OpenDbContext())
					{
						// Rows named "Web-Login" are left out. The rest are sorted by Sort, with a
						// missing Sort treated as 99, so unsorted rows come last.
						var data = db.Connection.Select<HLKOMMUNIKATION>(x => x.Bezeichner != "Web-Login").OrderBy(x => x.Sort.GetValueOrDefault(99));

						foreach (var entry in data)
						{
							// The first row of each kind in sort order wins. For three "T" rows
							// sorted 1, 2, 3, the first fills Phone1, the second Phone2, and the
							// third is ignored. Rows with any other Art are skipped.
							switch (entry.Art)
							{
								case "T":
									if (string.IsNullOrEmpty(result.Phone1))
									{
										result.Phone1 = entry.Bezeichner;
									}
									else if (string.IsNullOrEmpty(result.Phone2))
									{
										result.Phone2 = entry.Bezeichner;
									}
									break;
								case "F":
									if (string.IsNullOrEmpty(result.Fax))
									{
										result.Fax = entry.Bezeichner;
									}
									break;
								case "E":
									if (string.IsNullOrEmpty(result.Email))
									{
										result.Email = entry.Bezeichner;
									}
									break;
								case "M":
									if (string.IsNullOrEmpty(result.Mobile))
									{
										result.Mobile = entry.Bezeichner;
									}
									break;
								case "W":
									if (string.IsNullOrEmpty(result.Web))
									{
										result.Web = entry.Bezeichner;
									}
									break;
							}
						}
					}
					return result;
				});
			}
		}

		/// <summary>
		/// Each of the three queries takes the Status of the row whose flag column is "W". A
		/// missing row gives null through ?., and a null or blank status leaves that attendance
		/// type out of the dictionary.
		/// </summary>
		private void UpdateAttendanceReasons()
		{
			log.Debug("Loading AttendanceReasons.");
			using (var db = this.OpenDbContext())
			{
				var attReasonDic = new Dictionary<AttendanceType, string>();

				var presentReasonAlias = db.Connection.Single<Anw_Hl_Gruende>(anw => anw.Anwesend == "W")?.Status;
				var notPresentExcusedReasonAlias = db.Connection.Single<Anw_Hl_Gruende>(anw => anw.Unentschuldigt == "W")?.Status;
				var notPresentNotExcusedReasonAlias = db.Connection.Single<Anw_Hl_Gruende>(anw => anw.Entschuldigt == "W")?.Status;

				if (!string.IsNullOrWhiteSpace(presentReasonAlias)) attReasonDic.Add(AttendanceType.Present, presentReasonAlias);
				if (!string.IsNullOrWhiteSpace(notPresentExcusedReasonAlias)) attReasonDic.Add(AttendanceType.AbsentExcused, notPresentExcusedReasonAlias);
				if (!string.IsNullOrWhiteSpace(notPresentNotExcusedReasonAlias)) attReasonDic.Add(AttendanceType.Absent, notPresentNotExcusedReasonAlias);

				// Assigned through the property setter so the getter's caller sees the new
				// dictionary.
				this.AttendanceReasonsFromDb = attReasonDic;
			}
		}

		/// <summary>
		/// The lookup order is the same for every case. A non-blank configured code replaces the
		/// default code and returns at once, without touching the database. Otherwise a database
		/// alias for this type replaces it. Otherwise the hard-coded code stays. Example: with no
		/// configured code and a database alias "X" for Present, the result has Code "X" and the
		/// default name.
		/// </summary>
		public AttendanceReason GetAttendanceReason(AttendanceType attendanceType)
		{
			string attendanceReasonFromDb;

			switch (attendanceType)
			{
				case AttendanceType.Present:
					var attendanceReasonPresent = new AttendanceReason
					{
						Code = "A",
						Name = "Anwesend (itm:PORTAL)",
						Description = "Anwesend (itm:PORTAL)"
					};

					// Every link is null-conditional, so a missing ConfigurationManager or
					// settings object falls back to the database path.
					var attendancePresentFromConfig = this.ConfigurationManager?.Settings?.LecturerAccountOptions?.AttendancePresentCode;
					if (!string.IsNullOrWhiteSpace(attendancePresentFromConfig))
					{
						attendanceReasonPresent.Code = attendancePresentFromConfig;
						return attendanceReasonPresent;
					}

					// Reading this property can reload the dictionary when it is more than an hour
					// old.
					if (this.AttendanceReasonsFromDb.TryGetValue(attendanceType, out attendanceReasonFromDb))
					{
						attendanceReasonPresent.Code = attendanceReasonFromDb;
					}

					return attendanceReasonPresent;

				case AttendanceType.AbsentExcused:
					var attendanceReasonNotPresent = new AttendanceReason
					{
						Code = "U",
						Name = "Abwesend (itm:PORTAL)",
						Description = "Abwesend (itm:PORTAL)"
					};

					var attendanceNotPresentFromConfig = this.ConfigurationManager?.Settings?.LecturerAccountOptions?.AttendanceAbsentCode;
					if (!string.IsNullOrWhiteSpace(attendanceNotPresentFromConfig))
					{
						attendanceReasonNotPresent.Code = attendanceNotPresentFromConfig;
						return attendanceReasonNotPresent;
					}

					if (this.AttendanceReasonsFromDb.TryGetValue(attendanceType, out attendanceReasonFromDb))
					{
						attendanceReasonNotPresent.Code = attendanceReasonFromDb;
					}

					return attendanceReasonNotPresent;

				case AttendanceType.Absent:

					var attendanceReasonNotPresentNotExcused = new AttendanceReason
					{
						Code = "E",
						Name = "Entschuldigt (itm:PORTAL)",
						Description = "Entschuldigt (itm:PORTAL)"
					};

					var attendanceNotPresentNotExcusedFromConfig = this.ConfigurationManager?.Settings?.LecturerAccountOptions?.AttendanceAbsentExcusedCode;
					if (!string.IsNullOrWhiteSpace(attendanceNotPresentNotExcusedFromConfig))
					{
						attendanceReasonNotPresentNotExcused.Code = attendanceNotPresentNotExcusedFromConfig;
						return attendanceReasonNotPresentNotExcused;
					}

					if (this.AttendanceReasonsFromDb.TryGetValue(attendanceType, out attendanceReasonFromDb))
					{
						attendanceReasonNotPresentNotExcused.Code = attendanceReasonFromDb;
					}

					return attendanceReasonNotPresentNotExcused;

				// Any other attendance type gives null, and callers must handle it.
				default:
					return null;
			}
		}

		/// <summary>
		/// Runs inside the relation id getters. For each relation it takes the existing row's id or
		/// inserts a new row, then stores the id in its field.
		/// </summary>
		private void loadRelations()
		{
			log.Debug("Loading relations.");
			using (var db = OpenDbContext())
			{
				var relations = db.Connection.Select<HLBEZIEHUNG>();
				// Billing, linked person and account holder are matched by bez1. Parent-child is
				// matched by its art value through relationsByType.
				var relationsByName = relations.ToSafeDictionary(x => x.bez1);
				var relationsByType = relations.ToSafeDictionary(x => x.art);

				// BillingCustomer (Zahlungspflichtiger).
				if (relationsByName.ContainsKey(BillingPersonRelationName1))
				{
					this.billingRelationId = relationsByName[BillingPersonRelationName1].id;
				}
				else
				{
					// The id comes from GetNextId and is stored in the field before the insert, so
					// the field holds the new id once Insert succeeds.
					HLBEZIEHUNG relation = new HLBEZIEHUNG
					{
						id = db.GetNextId<HLBEZIEHUNG>(),
						art = 6,
						bez1 = BillingPersonRelationName1,
						bez2 = "Teilnehmer"
					};
					this.billingRelationId = relation.id;
					db.Connection.Insert(relation);
				}

				// LinkedPerson (Sub-Teilnehmer).
				if (relationsByName.ContainsKey(LinkedPersonRelationName1))
				{
					this.linkedPersonRelationId = relationsByName[LinkedPersonRelationName1].id;
				}
				else
				{
					HLBEZIEHUNG relation = new HLBEZIEHUNG
					{
						id = db.GetNextId<HLBEZIEHUNG>(),
						art = 1,
						bez1 = LinkedPersonRelationName1,
						bez2 = LinkedPersonRelationName2
					};
					this.linkedPersonRelationId = relation.id;
					db.Connection.Insert(relation);
				}

				// AccountHolder.
				if (relationsByName.ContainsKey(AccountHolderRelationName1))
				{
					this.accountHolderRelationId = relationsByName[AccountHolderRelationName1].id;
				}
				else
				{
					HLBEZIEHUNG relation = new HLBEZIEHUNG
					{
						id = db.GetNextId<HLBEZIEHUNG>(),
						art = 6,
						bez1 = AccountHolderRelationName1,
						bez2 = "Teilnehmer"
					};
					this.accountHolderRelationId = relation.id;
					db.Connection.Insert(relation);
				}

				// ParentChild.
				if (relationsByType.ContainsKey(ParentChildRelationType))
				{
					this.ParentChildRelationId = relationsByType[2].id;
				}
				else
				{
					HLBEZIEHUNG relation = new HLBEZIEHUNG
					{
						id = db.GetNextId<HLBEZIEHUNG>(),
						art = 2,
						bez1 = ParentChildRelationName1,
						bez2 = ParentChildRelationName2
					};
					this.ParentChildRelationId = relation.id;
					db.Connection.Insert(relation);
				}
			}
		}

		/// <summary>
		/// Age groups are reloaded from ALTERSKL at most once an hour. The first group whose
		/// inclusive VON..BIS range holds the age wins, in the order the rows were returned.
		/// Example: with groups 0–17 (KENNZ 1) and 18–64 (KENNZ 2), age 30 gives "2".
		/// </summary>
		public string GetAgeGroup(int age)
		{
			if ((this.lastAgeGroupUpdate + UpdateInterval) < DateTime.Now)
			{
				log.Debug("Load age groups.");
				using (var db = OpenDbContext())
				{
					this.ageGroups = db.Connection.Select<ALTERSKL>();
					this.lastAgeGroupUpdate = DateTime.Now;
				}
			}

			var group = ageGroups.FirstOrDefault(x => x.VON <= age && age <= x.BIS);
			if (group != null)
			{
				if (group.KENNZ != null)
				{
					return group.KENNZ.Value.ToString();
				}
			}
			// Also returned when the matching group has no KENNZ.
			return "0";
		}

		public string GetShortSalutation(string genderCode)
		{
			GESCHL x = GetGenderInfo(genderCode);

			if (x != null)
				return x.KURZANREDE;
			else
				return string.Empty;
		}

		public string GetSalutation(string genderCode)
		{
			GESCHL x = GetGenderInfo(genderCode);

			if (x != null)
				return x.ANREDE;
			else
				return string.Empty;
		}

		/// <summary>
		/// A null or blank code returns null before any reload. Matching on KURZ ignores case, so
		/// "m" and "M" find the same row. The salutation methods turn a null result into an empty
		/// string.
		/// </summary>
		public virtual GESCHL GetGenderInfo(string genderCode)
		{
			if (string.IsNullOrWhiteSpace(genderCode)) return null;

			if ((this.lastGenderInfosUpdate + UpdateInterval) < DateTime.Now)
			{
				log.Debug("Load Gender Info.");
				using (var db = OpenDbContext())
				{
					this.genderInfos = db.Connection.Select<GESCHL>();
					this.lastGenderInfosUpdate = DateTime.Now;
				}
			}

			return this.genderInfos.FirstOrDefault(x => x.KURZ.ToLower() == genderCode.ToLower());
		}

		public bool GetDiscountEvalUseCourseStart()
		{
			if ((this.lastDiscountEvalCourseStartUpdate + UpdateInterval) < DateTime.Now)
			{
				log.Debug("Load DiscountEvalCourseStart.");
				using (var db = OpenDbContext())
				{
					// Reads the first S78 value from SWITCH. With no rows, null reaches ToBool,
					// and the result is cached for an hour like the others.
					var discountEvalCourseStartYN = db.Connection.Column<string>("select S78 from SWITCH").FirstOrDefault();
					this.discountEvalCourseStart = discountEvalCourseStartYN.ToBool();
					this.lastDiscountEvalCourseStartUpdate = DateTime.Now;
				}
			}

			return this.discountEvalCourseStart;
		}
	}
}

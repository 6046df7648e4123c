using System;
using System.Collections.Generic;
using System.Diagnostics;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.Privoria.Entities
{
	/// <summary>
	/// The participation of a person to an event.
	/// </summary>
	[DebuggerDisplay("Id = {Id}, KNR= {KNR}, TNR={TNR}: {BET_OFFEN}€")]
	public class BELEGUNG : IHasModifiedDate, IHasId<int>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BELEGUNG"/> class.
		/// </summary>
		public BELEGUNG()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BELEGUNG"/> class, if a default participation should be created.
		/// </summary>
		/// <param name="createDefault">If <c>true</c>, default values will be set after the initialization.</param>
		/// <param name="isPrivoriaV5">If <c>true</c> the version is Privoria 5 CRM; if <c>false</c> it is Privoria 4.</param>
		public BELEGUNG(bool createDefault, bool isPrivoriaV5)
		{
			// Without createDefault nothing is set, so every nullable column stays null; only this
			// flag fills the defaults for a new booking.
			if (createDefault)
			{
				this.ANM_DATUM = DateTime.Now;
				// EINTRITT and AUSTRITT get Constants.MINDATE rather than null, as the existing
				// comment notes, so the Access version of Privoria also sees values in these columns.
				this.EINTRITT = Constants.MINDATE; // damit es in der ACCESS Privoria auch einträge gibt..
				this.AUSTRITT = Constants.MINDATE;
				// gebuehr_ab follows the same rule as EINTRITT: a minimum date rather than null,
				// matching what Access writes.
				this.gebuehr_ab = Constants.MINDATE; // kommen lt. Access auch...
				// Erm_Grund is -1 rather than 0 or null, so a new booking starts with that value
				// until a reason is set.
				this.Erm_Grund = -1;
				this.BETRAG = 0;
				this.BET_OFFEN = 0;
				// DGFHDGH starts as "I", the ignore value listed in its summary, so a new booking
				// gets no discount rule by sex.
				this.DGFHDGH = "I";

				// The columns below are only filled for Privoria 4; for Privoria 5 they stay null, and
				// the FP_ and health columns in the else branch are filled instead.
				if (!isPrivoriaV5)
				{
					this.ZAHLNR = 0;
					this.BMS = 0;
					// STATUS_2 and VKZ get a single space, not an empty string, while the text
					// columns after them get "".
					this.STATUS_2 = " ";
					this.VKZ = " ";
					this.UEBERN_JN = "";
					this.UEBERN_VON = Constants.MINDATE;
					this.UEBERN_BIS = Constants.MINDATE;
					this.Anreise_Um = "";
					this.Anreise_Info = "";
					this.Abreise_Um = "";
					this.Abreise_Info = "";
					this.Hotel_Name1 = "";
					this.Hotel_Name2 = "";
					this.Hotel_Name3 = "";
					this.Hotel_Name4 = "";
					this.Hotel_Nr = 0;
					this.Hotel_Preis = 0;
					this.Hotel_Info = "";
					this.Hotel_Bez = "";
					this.Hotel_Bearb = "";
					this.Fruehstueck = "";
					this.zimmertyp = 0;
					this.dzname = "";
					this.raucher = "";
					this.hotel_beztn = "";
					this.MF_AnwTag1 = "";
					this.MF_FehlStdN = 0;
					this.MF_FehlStdV = 0;
					this.MF_FehlStdK = 0;
					// MF_OK starts as "W", while the other one-letter flags here (mf_ordteiln,
					// mf_wiederholernr, matura) start as "F".
					this.MF_OK = "W";
					this.mf_ordteiln = "F";
					this.MF_BEMERKUNG = "";
					this.mf_wiederholernr = "F";
					this.tnr_ma = 0;
					this.matura = "F";
					this.rabatt_txt = "";
					this.kasse_2 = 0;
					this.vertreterid = 0;
					this.epayment_id = 0;
				}
				else
				{
					// Only Privoria 5 receives these FP_, diet, allergy and illness defaults; under
					// Privoria 4 they stay null.
					this.FP_GESCHWISTERNAME = string.Empty;
					this.FP_FIRMA = 0;
					this.FP_TEILNAHME_TEXT = string.Empty;
					this.FP_HEIMWEG_TEXT = string.Empty;
					this.FP_FOTO_JN = string.Empty;
					this.FP_OHNE_AUFSICHT_JN = string.Empty;
					this.VEGETARISCH_JN = string.Empty;
					this.ALLERGIEN_JN = string.Empty;
					this.ALLERGIEN_TEXT = string.Empty;
					this.KRANKHEITEN_TEXT = string.Empty;
					this.ANMZAHLART = 0;
				}

				// From here on the defaults apply to both versions.
				this.abwzpid = 0;
				this.KASSENZ = 0;
				// ANMELDEART "I" is the Internet value given in its summary.
				this.ANMELDEART = "I";
				this.FIRMA = 0;
				// RATENZAHLUNGJN starts as "N", so a new booking begins without instalment
				// payment.
				this.RATENZAHLUNGJN = "N";
				this.HistorieKrit1 = "";
				this.HistorieKrit2 = "";
				this.HistorieKrit3 = "";
				this.HistorieKrit4 = "";
				this.HistorieKrit5 = "";
				this.HistorieKrit6 = "";
				// historiekrit7 to 16 differ in case from HistorieKrit1 to 6; the names are kept
				// as they stand, since OrmLite maps each property name to a column.
				this.historiekrit7 = "";
				this.historiekrit8 = "";
				this.historiekrit9 = "";
				this.historiekrit10 = "";
				this.historiekrit11 = "";
				this.historiekrit12 = "";
				this.historiekrit13 = "";
				this.historiekrit14 = "";
				this.historiekrit15 = "";
				this.historiekrit16 = "";
				// The reminder-lock flag is null for Privoria 5 but "" for Privoria 4, so the two
				// versions store different values when no lock is set.
				this.MahnSperreJN = isPrivoriaV5 ? null : "";
				// MahnSperreBis is a minimum date in both versions, even when MahnSperreJN is
				// null.
				this.MahnSperreBis = Constants.MINDATE;
				this.Bemerk_Ext = "";
				// The travel and hotel dates get a minimum date for both versions, while the
				// matching text and number fields are only set for Privoria 4.
				this.Anreise_Am = Constants.MINDATE;
				this.Abreise_Am = Constants.MINDATE;
				this.Hotel_Von = Constants.MINDATE;
				this.Hotel_Bis = Constants.MINDATE;
				this.Hotel_BearbDat = Constants.MINDATE;
				this.g_auftraggeb = "F";
				this.FIRMABELEGID = 0;
				// lsgeplantam is filled for both versions, even though the other payment fields
				// nearby are version-dependent.
				this.lsgeplantam = Constants.MINDATE;
			}
		}

		/// <summary>
		/// The ID of the participation.
		/// </summary>
		/// <value>ID der Belegung.</value>
		[Required]
		[PrimaryKey]
		[Alias("ID")]
		public int Id { get; set; }
		/// <summary>
		/// The customer number of the attendee.
		/// </summary>
		/// <value>Knr des Teilnehmers.</value>
		public string KNR { get; set; }
		/// <summary>
		/// The internal ID of the attende (never the same, even if the same customer comes again!).
		/// </summary>
		/// <value>Interne ID des Teilnehmers (nie gleich, auch wenn gleicher Kunde erneut kommt!).</value>
		public int? TNR { get; set; }
		/// <summary>
		/// ZAHLNR, KASSENZ, RCHGNR and kasse_2 are doubles, while the money fields are decimal.
		/// </summary>
		public double? ZAHLNR { get; set; }
		/// <summary>
		/// The type of payment (Lastschrift = Bankinfo, Rechnung= Blanko, Vorkasse = Vor Kurs, Nachname = Kassendaten,...).
		/// </summary>
		/// <value>Die Art der Zahlung (Lastschrift = Bankinfo, Rechnung = Blanko, Vorkasse = Vor Kurs, Nachnahme = Kassendaten...).</value>
		public string ZAHLART { get; set; }
		/// <summary>
		/// The fee calculated for the attendee.
		/// </summary>
		/// <value>Das für die Belegung berechnete Entgelt.</value>
		public decimal? ENTGELT { get; set; }
		/// <summary>
		/// The outstanding balance.
		/// </summary>
		/// <value>Offener Betrag.</value>
		public decimal? BET_OFFEN { get; set; }
		/// <summary>
		/// The number of the booking.
		/// </summary>
		/// <value>Belegnr.</value>
		public string BELEGNR { get; set; }
		/// <summary>
		/// BMS is only preset for Privoria 4.
		/// </summary>
		public short? BMS { get; set; }
		/// <summary>
		/// The date of printing of the invoice.
		/// </summary>
		/// <value>Datum des Druckens der Rechnung.</value>
		public DateTime? RCHG_DATUM { get; set; }
		/// <summary>
		/// STATUS_1 is never preset by the default constructor, while STATUS_2 is.
		/// </summary>
		public string STATUS_1 { get; set; }
		public string STATUS_2 { get; set; }
		public string BEMERKUNG { get; set; }
		/// <summary>
		/// ANM_DATUM is set from local DateTime.Now in the default constructor, not UTC.
		/// </summary>
		public DateTime? ANM_DATUM { get; set; }
		public string BEARBEITER { get; set; }
		public DateTime? BEARBDATUM { get; set; }
		/// <summary>
		/// An indicator of whetter or not the person is qualified for a discount.
		/// </summary>
		/// <value>Gibt an, ob die Person unter eine Ermäßigung fällt (F für Frau, H für Herr, I für Ignorieren).</value>
		public string DGFHDGH { get; set; }
		/// <summary>
		/// KASSENZ is zeroed for both versions.
		/// </summary>
		public double? KASSENZ { get; set; }
		public string BANK { get; set; }
		public string KONTO { get; set; }
		public string BLZ { get; set; }
		public string KONTO_INH { get; set; }
		/// <summary>
		/// BETRAG and BET_OFFEN both start at 0, while ENTGELT stays null.
		/// </summary>
		public decimal? BETRAG { get; set; }
		/// <summary>
		/// Indicator of whether or not the participant is visiting partially or totally.
		/// </summary>
		/// <value>Gibt an, ob der Teilnehmer halb oder ganz teilnimmt.</value>
		public short? TEIL_REAL { get; set; }
		/// <summary>
		/// DRUCKUEBERW and DRUCKANMELD are never preset and stay null until they are set elsewhere.
		/// </summary>
		public DateTime? DRUCKUEBERW { get; set; }
		public DateTime? DRUCKANMELD { get; set; }
		/// <summary>
		/// Indicator of whether or not the current person is qualified for a discount.
		/// </summary>
		/// <value>Gibt an, ob die Person zurzeit eine Ermäßigung erhält.</value>
		public string VKZ { get; set; }
		/// <summary>
		/// FIRMA is zeroed for both versions; FP_FIRMA only for Privoria 5.
		/// </summary>
		public int? FIRMA { get; set; }
		public double? RCHGNR { get; set; }
		/// <summary>
		/// The registration of the email (I for Internet, 1 for Fax,...).
		/// </summary>
		/// <value>Die Anmeldeart (I für Internet, 1 für Fax,...).</value>
		public string ANMELDEART { get; set; }
		/// <summary>
		/// The start entry for the event accelerated by the time spent before.
		/// </summary>
		/// <value>Der Eintritt für die Veranstaltung wird um die vorher gesetzte Zeit nach vorne verschoben.</value>
		public DateTime? EINTRITT { get; set; }
		/// <summary>
		/// The end entry for the event accelerated by the time spent afterwars.
		/// </summary>
		/// <value>Der Austritt für die Veranstaltung wird um die nachher gesetzte Zeit nach hinten verschoben.</value>
		public DateTime? AUSTRITT { get; set; }
		/// <summary>
		/// Indicator of whether or not the attendee wants to and is permitted to pay in healthy installments.
		/// </summary>
		/// <value>Gibt an, ob der Teilnehmer unter der Voraussetzung, dass Ratenzahlung zugelassen werden kann, auf Ratenzahlung wechseln will.</value>
		public string RATENZAHLUNGJN { get; set; }
		/// <summary>
		/// Indicator of whether or not a stay overnight is planned.
		/// </summary>
		/// <value>Gibt an, ob eine Übernachtung geplant ist.</value>
		public string UEBERN_JN { get; set; }
		/// <summary>
		/// The date of which occupiying should start.
		/// </summary>
		/// <value>Das Datum ab dem die Belegung des Platzes gestartet werden muss.</value>
		public DateTime? UEBERN_VON { get; set; }
		/// <summary>
		/// The date at which the occupying should end.
		/// </summary>
		/// <value>Das Datum, bis wann der Kurs gebucht werden soll.</value>
		public DateTime? UEBERN_BIS { get; set; }
		/// <summary>
		/// The time limit until the email can be used for booking.
		/// </summary>
		/// <value>Die Zeit bis es ongeachtet der Vormerkfrist als Anmeldung behandelt wird.</value>
		public DateTime? PLATZ_BIS { get; set; }
		/// <summary>
		/// Entry 1 for spillover log.
		/// </summary>
		/// <value>1.Eintrag für das Überlaufprotokoll.</value>
		public string HistorieKrit1 { get; set; }
		/// <summary>
		/// Entry 2 for spillover log.
		/// </summary>
		/// <value>2. Eintrag für das Überlaufprotokoll.</value>
		public string HistorieKrit2 { get; set; }
		/// <summary>
		/// Entry 3 for spillover log.
		/// </summary>
		/// <value>3. Eintrag für das Überlaufprotokoll.</value>
		public string HistorieKrit3 { get; set; }
		/// <summary>
		/// Entry 4 for spillover log.
		/// </summary>
		/// <value>4. Eintrag für das Überlaufprotokoll.</value>
		public string HistorieKrit4 { get; set; }
		/// <summary>
		/// Entry 5 for spillover log.
		/// </summary>
		/// <value>5. Eintrag für das Überlaufprotokoll.</value>
		public string HistorieKrit5 { get; set; }
		/// <summary>
		/// Entry 6 for spillover log.
		/// </summary>
		/// <value>6. Eintrag für das Überlaufprotokoll.</value>
		public string HistorieKrit6 { get; set; }
		/// <summary>
		/// The Business Identifier Code (BIC; also known as ISO 9362, BIC code, ISO ID, or Bank Identifier Code) of the attendee's ban.
		/// </summary>
		/// <value>Der Bank Identifizierungsschlüssel (BIC; auch bekannt als ISO 9362, BIC-Kode, ISO ID, oder Bank Identifikations Kode) der Bank des Teilnehmers.</value>
		public string BIC { get; set; }
		/// <summary>
		/// The International Bank Account Number (IBAN) of the attendee.
		/// </summary>
		/// <value>Die internationale Bankkontonummer (IBAN) des Teilnehmers.</value>
		public string IBAN { get; set; }
		/// <summary>
		/// This is the field that the default constructor sets to -1.
		/// </summary>
		public int? Erm_Grund { get; set; }
		/// <summary>
		/// The arrival date.
		/// </summary>
		/// <value>Das Anreisedatum.</value>
		public DateTime? Anreise_Am { get; set; }
		/// <summary>
		/// The start time of arrival.
		/// </summary>
		/// <value>Ankommen am Datum um diese Zeit.</value>
		public string Anreise_Um { get; set; }
		/// <summary>
		/// More information about the arrival.
		/// </summary>
		/// <value>Weitere Informationen zur Anreise.</value>
		public string Anreise_Info { get; set; }
		/// <summary>
		/// The departure date.
		/// </summary>
		/// <value>Das Abreisedatum.</value>
		public DateTime? Abreise_Am { get; set; }
		/// <summary>
		/// The time of departure.
		/// </summary>
		/// <value>Abfahren am Datum um diese Zeit.</value>
		public string Abreise_Um { get; set; }
		/// <summary>
		/// More information about the departure.
		/// </summary>
		/// <value>Weitere Informationen zur Abreise.</value>
		public string Abreise_Info { get; set; }
		/// <summary>
		/// Line 1 of the hotel booking.
		/// </summary>
		/// <value>Zeile 1 der Hotelbuchung.</value>
		public string Hotel_Name1 { get; set; }
		/// <summary>
		/// Line 2 of the hotel booking.
		/// </summary>
		/// <value>Zeile 2 der Hotelbuchung.</value>
		public string Hotel_Name2 { get; set; }
		/// <summary>
		/// Line 3 of the hotel booking.
		/// </summary>
		/// <value>Zeile 3 der Hotelbuchung.</value>
		public string Hotel_Name3 { get; set; }
		/// <summary>
		/// Line 4 of the hotel booking.
		/// </summary>
		/// <value>Zeile 4 der Hotelbuchung.</value>
		public string Hotel_Name4 { get; set; }
		/// <summary>
		/// The internal hotel number.
		/// </summary>
		/// <value>Die interne Hotelnummer.</value>
		public int? Hotel_Nr { get; set; }
		/// <summary>
		/// The date on which the hotel booking begins.
		/// </summary>
		/// <value>Datum, ab dem die Hotelbuchung beginnt.</value>
		public DateTime? Hotel_Von { get; set; }
		/// <summary>
		/// The date on which the hotel booking ends.
		/// </summary>
		/// <value>Datum, ab dem die Hotelbuchung endet.</value>
		public DateTime? Hotel_Bis { get; set; }
		/// <summary>
		/// The price for the hotel booking.
		/// </summary>
		/// <value>Preis für den Hotelaufenthalt.</value>
		public double? Hotel_Preis { get; set; }
		/// <summary>
		/// More information regarding the hotel booking.
		/// </summary>
		/// <value>Zusätzliche Information zum Hotelaufenthalt.</value>
		public string Hotel_Info { get; set; }
		/// <summary>
		/// The description for the hotel booking.
		/// </summary>
		/// <value>Beschreibung der Hotelbuchung.</value>
		public string Hotel_Bez { get; set; }
		/// <summary>
		/// The handler of the hotel booking.
		/// </summary>
		/// <value>Wer hat die Hotelbuchung bearbeitet.</value>
		public string Hotel_Bearb { get; set; }
		/// <summary>
		/// The date and time that the hotel booking was last modified.
		/// </summary>
		/// <value>Wann wurde die Hotelbuchung zuletzt bearbeitet.</value>
		public DateTime? Hotel_BearbDat { get; set; }
		/// <summary>
		/// Remarks regarding breakfast.
		/// </summary>
		/// <value>Bemerkungen zum Frühstück.</value>
		public string Fruehstueck { get; set; }
		/// <summary>
		/// The extended remarks of the attendee.
		/// </summary>
		/// <value>Zusätzliche ausführliche Bemerkungen des Teilnehmers.</value>
		public string Bemerk_Ext { get; set; }
		/// <summary>
		/// The first day of the class.
		/// </summary>
		/// <value>Der erste Tag des Kurses.</value>
		public string MF_AnwTag1 { get; set; }
		/// <summary>
		/// The number of attended hours.
		/// </summary>
		/// <value>Die Anzahl der besuchten Stunden.</value>
		public double? MF_FehlStdN { get; set; }
		/// <summary>
		/// The number of hours with a valid excuse for staying away.
		/// </summary>
		/// <value>Die Anzahl der Stunden mit gültiger Entschuldigung.</value>
		public double? MF_FehlStdV { get; set; }
		/// <summary>
		/// The number of hours without a valid excuse.
		/// </summary>
		/// <value>Die Anzahl der Stunden ohne gültiger Entschuldigung.</value>
		public double? MF_FehlStdK { get; set; }
		/// <summary>
		/// The title of the course.
		/// </summary>
		/// <value>Die Art/Bezeichnung des Kurses.</value>
		public string g_auftraggeb { get; set; }
		/// <summary>
		/// Indicator of whether or not a reminder-lock exists with the participant.
		/// </summary>
		/// <value>Gibt an, ob mit dem Teilnehmer eine Mahn-Sperre besteht.</value>
		public string MahnSperreJN { get; set; }
		/// <summary>
		/// The date up to the reminder-lock should be applied to the participant.
		/// </summary>
		/// <value>Das Datum, bis wohin die Mahnsperre für den Teilnehmer gilt.</value>
		public DateTime? MahnSperreBis { get; set; }
		/// <summary>
		/// MF_OK, like the other MF_ attendance fields, is only preset for Privoria 4.
		/// </summary>
		public string MF_OK { get; set; }
		public string MF_BEMERKUNG { get; set; }
		/// <summary>
		/// Indicator of whether or not the attendee has attended the class partially or totally.
		/// </summary>
		/// <value>Gibt an, ob der Teilnehmer den Kurs ganz oder teilweise teilgenommen hat.</value>
		public string mf_ordteiln { get; set; }
		/// <summary>
		/// tnr_ma is only zeroed for Privoria 4.
		/// </summary>
		public int? tnr_ma { get; set; }
		public string historiekrit7 { get; set; }
		public string historiekrit8 { get; set; }
		public string historiekrit9 { get; set; }
		public string historiekrit10 { get; set; }
		public string historiekrit11 { get; set; }
		public string historiekrit12 { get; set; }
		public string historiekrit13 { get; set; }
		public string historiekrit14 { get; set; }
		public string historiekrit15 { get; set; }
		public string historiekrit16 { get; set; }
		/// <summary>
		/// The moment at which the provision is valid.
		/// </summary>
		/// <value>Ab wann ist die Ermäßigung gültig.</value>
		public DateTime? gebuehr_ab { get; set; }
		/// <summary>
		/// Indicator of whether or not the repetitive student is new.
		/// </summary>
		/// <value>Gibt an, ob der Wiederholer neu belegt ist.</value>
		public string mf_wiederholernr { get; set; }
		/// <summary>
		/// abwzpid is zeroed for both versions.
		/// </summary>
		public int? abwzpid { get; set; }
		public string info { get; set; }
		/// <summary>
		/// The schedule of the class.
		/// </summary>
		/// <value>Der Terminplan des Kurses.</value>
		public string matura { get; set; }
		public int? zimmertyp { get; set; }
		public string dzname { get; set; }
		public string raucher { get; set; }
		public string hotel_beztn { get; set; }
		public string sepa { get; set; }
		/// <summary>
		/// The description of discount.
		/// </summary>
		/// <value>Der Text der Rabatt-Gewährung.</value>
		public string rabatt_txt { get; set; }
		public double? kasse_2 { get; set; }
		public int? vertreterid { get; set; }
		public DateTime? lsgeplantam { get; set; }
		/// <summary>
		/// The payment ID for online payment verification.
		/// </summary>
		/// <value>Die Zahlungs-ID für die Verifizierung der Onlinezahlung.</value>
		public int? epayment_id { get; set; }
		/// <summary>
		/// The source of the participation.
		/// </summary>
		/// <value>Die Quelle der Belegung.</value>
		public string ANM_QUELLE { get; set; }
		/// <summary>
		/// BEZUG and storn_geb are never preset and stay null for new bookings.
		/// </summary>
		public int? BEZUG { get; set; }
		public decimal? storn_geb { get; set; }
		/// <summary>
		/// The FP_ fields through ANMZAHLART are the ones preset only for Privoria 5.
		/// </summary>
		public string FP_GESCHWISTERNAME { get; set; }
		public int? FP_FIRMA { get; set; }
		public string FP_TEILNAHME_TEXT { get; set; }
		public string FP_HEIMWEG_TEXT { get; set; }
		public string FP_FOTO_JN { get; set; }
		public string FP_OHNE_AUFSICHT_JN { get; set; }
		public string VEGETARISCH_JN { get; set; }
		public string ALLERGIEN_JN { get; set; }
		public string ALLERGIEN_TEXT { get; set; }
		public string KRANKHEITEN_TEXT { get; set; }
		public int? ANMZAHLART { get; set; }
		/// <summary>
		/// The ID of the corporate booking.
		/// </summary>
		/// <value>Die ID der Firmendozentbelegung.</value>
		public int? FIRMABELEGID { get; set; }
		/// <summary>
		/// Indicator of whether or not the participant is part of the online business.
		/// </summary>
		/// <value>Gibt an, ob der Teilnehmer zum Onlinegeschäft gehört.</value>
		public string NURONLINE { get; set; }
		/// <summary>
		/// The payments of the participant.
		/// </summary>
		/// <value>Die Zahlungen des Teilnehmers.</value>
		[Reference]
		public List<ZAHLUNG> Zahlungen { get; set; }
	}
}

/*
 * Holds the fixed codes, status texts and integer keys that the program writes or compares
 * against, grouped by subject in nested classes. Most members are const, and C# copies const
 * values into every assembly that uses them, so a changed value reaches callers only after they
 * are rebuilt. The DateTime and Guid values are static fields instead, because those types cannot
 * be const. Several texts recur across groups: "Zugeordnet" appears in AnmStatus, Doz2KursStatus,
 * Raum2KursStatus and E2AStatus, so a value taken from one group also equals the others.
 */
namespace cyvivan.Connect.LISSY
{
    public static class Constants
    {
        /// <summary>
        /// Yes/no flags are one-letter strings, not bool or char. An ordinal comparison with
        /// lower-case "j" does not match Ja.
        /// </summary>
        public const string Ja = "J";
        public const string Nein = "N";

        /// <summary>
        /// The gender codes are single letters as well, with "X" for NotSpecified, so a null or
        /// empty value matches none of them.
        /// </summary>
        public const string Male = "M";
        public const string Female = "W";
        public const string Divers = "D";
        public const string NotSpecified = "X";

        /// <summary>
        /// These are one-letter codes. Debitor.Firma further down holds the full word "Firma", so
        /// the two constants are not interchangeable.
        /// </summary>
        public const string Firma = "F";
        public const string VStaette = "V";

        public const string Allgemein = "Allgemein";

        public static class Etc
        {
            public const string DEFAULT_ACCESS_CODE = "feld1";

            public const string ACCESS_CODES = "AccessCodes";

            public const string PORTAL_NOTIFICATION_USERNAME = @"cyvivan.Portal-Kursleitung";   // Das muss so statisch sein!!

            public const string SYSTEM_INFO_GROUP = "Systeminfo";

            public const string LOGIN_USERNAME = "cyvivan.Connect";

            public const string ITEM_GROUP = "ITEM";

            /// <summary>
            /// DateTime cannot be const, so this is a static field, initialised once when
            /// Constants.Etc is first used.
            /// </summary>
            public static System.DateTime PENDING_DISCOUNT_EXPIRY = new System.DateTime(1999, 12, 31);
        }

        public static class Ertrag
        {
            /// <summary>
            /// A Guid cannot be const, so the fixed value is parsed once from its string form by
            /// the static initialiser and kept readonly.
            /// </summary>
            public static readonly System.Guid GegenbuchungRowId =
                new System.Guid("44EB0C26-38F9-4416-9896-3E990C1D2102");
        }

        /// <summary>
        /// Unlike its siblings, this class is not static, although it holds only constants. Seven
        /// of its texts are spelled exactly like LogArt members, so LogArt.Mandatanlage.ToString()
        /// equals Mandatanlage here. Linkentfernung and Storno have no LogArt counterpart, and
        /// LogArt.Buchung has none here, so renaming either side breaks that equality.
        /// </summary>
        public class BankkontenLogArt
        {
            public const string Mandatloeschung = "Mandatlöschung";
            public const string Kontoloeschung = "Kontolöschung";
            public const string Mandatanlage = "Mandatanlage";
            public const string Mandataenderung = "Mandatänderung";
            public const string Linkentfernung = "Linkentfernung";
            public const string Kontoanlage = "Kontoanlage";
            public const string Mandatverlaengerung = "Mandatverlängerung";
            public const string Kontoaenderung = "Kontoänderung";
            public const string Storno = "Storno";
        }

        /// <summary>
        /// Integer keys start at 1, so 0 or an unset int matches none of them.
        /// </summary>
        public static class Adr2AdrTyp
        {
            public const int Rechnung          = 1;
            public const int SubTeilnehmer     = 2;
            public const int PartnerAnmeldung  = 3;
        }

        /// <summary>
        /// Four of these texts come in pairs with a "gelöscht" or "aufgehoben" counterpart:
        /// Interessentenliste, Reservierung, Warteliste and Zugeordnet. Gegengebucht is lower case
        /// and equals E2AStatus.GEGENGEBUCHT. Zugeordnet and ZuordnungAufgehoben equal the
        /// same-named values in Doz2KursStatus and Raum2KursStatus.
        /// </summary>
        public static class AnmStatus
        {
            public const string Angemeldet = "Angemeldet";
            public const string Abgemeldet = "Abgemeldet";
            public const string Interessentenliste = "Interessentenliste";
            public const string InteressentenlisteGelöscht = "von Interessentenliste gelöscht";
            public const string Reservierung = "Reservierung";
            public const string ReservierungGelöscht = "von Reservierung gelöscht";
            public const string Warteliste = "Warteliste";
            public const string WartelisteGelöscht = "von Warteliste gelöscht";
            public const string Zugeordnet = "Zugeordnet";
            public const string ZuordnungAufgehoben = "Zuordnung aufgehoben";
            public const string Gegengebucht = "gegengebucht";
            /// <summary>
            /// The two Gutschein values hold "Ausgestellt" and "Storniert", not their member names,
            /// so a search for the member name as text finds nothing.
            /// </summary>
            public const string GutscheinAusgestellt = "Ausgestellt";
            public const string GutscheinStorniert = "Storniert";
        }

        public static class AnmeldeTyp
        {
            /// <summary>
            /// The member names carry the MF_ANMELD_TYP_ prefix, but the stored values are only the
            /// short upper-case words "ANONYM" and "PERS".
            /// </summary>
            public const string MF_ANMELD_TYP_ANONYM = "ANONYM";
            public const string MF_ANMELD_TYP_PERSONAL = "PERS";
        }

        public static class Anmeldeart
        {
            /// <summary>
            /// The members are upper case, but the values are mixed-case words, and PERSOENLICH
            /// stores "Persönlich" with an umlaut, so comparisons must use these exact texts.
            /// </summary>
            public const string TELEFON = "Telefon";
            public const string INTERNET = "Internet";
            public const string POST = "Post";
            public const string PERSOENLICH = "Persönlich";
        }

        public static class Anrede
        {
            public const string SehrGeehrteFrau = "Sehr geehrte Frau";
            /// <summary>
            /// SehrGeehrteHerr holds "Sehr geehrter Herr", ending in "r" where its name does not.
            /// These are complete greeting texts, not codes.
            /// </summary>
            public const string SehrGeehrteHerr = "Sehr geehrter Herr";
            public const string SehrGeehrteDamenUndHerren = "Sehr geehrte Damen und Herren";
            public const string GutenTag = "Guten Tag";
        }

        public static class CompensationFees
        {
            /// <summary>
            /// The note is free text with an umlaut, while the other five members of this class are
            /// short upper-case codes.
            /// </summary>
            public const string COMPENSATION_DISCOUNT_NOTE = "Ausgleich Ermäßigung";

            public const string FeeQuantity = "EBAS";

            public const string DiscountType = "ERMAESS";

            public const string OffsetPaymentType = "GEGEN";

            public const string CancellationType = "STORNO";

            public const string CancelledPaymentType = "ZAHLSTORNO";
        }

        /// <summary>
        /// Plain integer keys; nothing here derives one from another. Inside Config, the simple
        /// name Kurs binds to Config.Kurs, so code nested here must write Constants.Kurs to reach
        /// the course constants further down.
        /// </summary>
        public static class Config
        {
            public const int Mandanten = 100704;

            public static class Finanzen
            {
                public const int GuthabenAbwKToInh = 100394;
                public const int DTAusHHStelle = 100186;
                public const int DEBITOR = 100395;
                public const int KREDITOR = 100396;
            }

            public static class Kurs
            {
                public const int UST = 183;
            }

            public static class SEPA
            {
                public const int VerlaufPreNot = 420;
                public const int VelaufBank = 421;
                public const int Stichtage = 427;
            }
        }

        /// <summary>
        /// OnlineFeeGroup holds "Online-Kurs", the same text as Kurs.KursTyp.Online, while Online
        /// holds only "Online", so the two online constants of this class are not equal.
        /// </summary>
        public static class CourseVariations
        {
            public const string AttendanceMode = "Anwesenheits-Art";
            public const string Offline = "Präsenz";
            public const string Online = "Online";
            public const string ParentChild = "Eltern-Kind";
            public const string Parent = "Elternteil";
            public const string Child = "Kind"; 
            public const string OnlineFeeGroup = "Online-Kurs";
        }

        public static class Debitor
        {
            /// <summary>
            /// Each value equals its member name.
            /// </summary>
            public const string Teilnehmer = "Teilnehmer";
            public const string Firma = "Firma";
            public const string Sonstige = "Sonstige";
            public const string Dozent = "Dozent";
        }

        /// <summary>
        /// Holds the same two texts as Raum2KursStatus and the matching members of AnmStatus.
        /// </summary>
        public static class Doz2KursStatus
        {
            public const string Zugeordnet = "Zugeordnet";
            public const string ZuordnungAufgehoben = "Zuordnung aufgehoben";         // nur bei neu zugeordnet wieder löschen
        }

        public static class E2AStatus
        {
            // Der default Status ist immer "Zugeordnet"
            public const string Zugeordnet = "Zugeordnet";

            //Dieser Status wird gesetzt, wenn die Ertrags-Buchung gegengebucht wird, oder Differenz (gegengebuchter unterdeckter Betrag) 
            //an den nächsten TN/Fa/S verrechnet wird.
            public const string GEGENGEBUCHT = "gegengebucht";
        }

        /// <summary>
        /// Of the three groups, only Art uses abbreviated values. Schriftlich ends in a period, and
        /// an exact comparison must include it.
        /// </summary>
        public static class Einwilligung
        {
            // Art
            public static class Art
            {
                public const string Buchung = "I-Buchung"; // Im Buchungsprozess abgefragt
                public const string Formular = "I-Formular"; // Im Webformular  abgefragt
                public const string Profil = "I-Profil"; // In der Maske 'Profil'
                public const string Schriftlich = "Schrift."; // Schriftlich in der Maske 'Teilnehmer'
            }

            // SIDTYP
            public static class SidTyp
            {
                public const string Adresse = "Adresse"; // (Veranstalter)
                public const string Data = "Data"; // CC
                public const string Mitarbeiter = "Mitarbeiter";
            }

            // TYP
            public static class Typ
            {
                /// <summary>
                /// Datenschutzerklaerung is stored as the short code "DSE", while the two
                /// newsletter members hold their own names.
                /// </summary>
                public const string Datenschutzerklaerung = "DSE";
                public const string Newsletter = "Newsletter";
                public const string NewsletterPostal = "NewsletterPostal";
            }
        }

        /// <summary>
        /// Guthaben and Gutschein share the PERIODE value "#intern" and differ only in KNR, so a
        /// check on PERIODE alone matches both.
        /// </summary>
        public static class Kurs
        {
            public static class Anmeldeform
            {
                public const string EINZELANMELDUNG = "Einzelanmeldung";
                public const string PAUSCHALANMELDUNG_KINDERN = "Pauschalanmeldung mit Kindern";
                public const string EINZELANMELDUNG_KINDERN = "Einzelanmeldung mit Kindern";
                public const string PAUSCHALANMELDUNG = "Pauschalanmeldung";
            }

            public static class Guthaben
            {
                public const string PERIODE = "#intern";
                public const string KNR = "GUTHABEN_TN";
            }

            public static class Gutschein
            {
                public const string PERIODE = "#intern";
                public const string KNR = "GUTSCHEINE_TN";
            }

            public static class KursTyp
            {
                public const string Gutschein = "Gutschein";
                /// <summary>
                /// Hybrid and Praesenz store display texts with spaces, parentheses or umlauts, so
                /// matching them needs the exact text.
                /// </summary>
                public const string Hybrid = "Gemischt (Online-/Präsenzkurs)";
                public const string Online = "Online-Kurs";
                public const string Praesenz = "Präsenzkurs";
            }

            public static class Status
            {
                /// <summary>
                /// Every status is lower case, and INPLANUNG holds "in Planung" with a space.
                /// </summary>
                public const string GEPLANT = "geplant";
                public const string ABGESAGT = "abgesagt";
                public const string STATTGEFUNDEN = "stattgefunden";
                public const string AUSGEFALLEN = "ausgefallen";
                public const string INPLANUNG = "in Planung";
                public const string KOPIERT = "kopiert";
            }
        }

        public static class Mandatstyp
        {
            /// <summary>
            /// Both values are lower-case words.
            /// </summary>
            public const string Einmalig = "einmalig";
            public const string Wiederkehrend = "wiederkehrend";
        }

        /// <summary>
        /// Integer mask ids, mostly ascending from 1; several entries are listed out of numeric
        /// order.
        /// </summary>
        public static class Mask
        {
            public const int TEILNEHMER_P = 1;
            public const int DOZENT_P = 2;
            public const int FIRMA = 3;
            public const int VERRAUM = 4;
            public const int RECHNUNG = 5;
            public const int TEXTVERARBEITUNG = 6;
            public const int KURS = 7;
            public const int ANMELDUNG = 8;
            public const int DOZENT2KURS = 9;
            public const int RAUM2KURS = 10;
            public const int PARTNER = 11;
            public const int MEDIEN = 61;
            public const int MENU_TOOL = 12;
            public const int BASE_TOOL = 13;
            public const int REPORTS = 14;
            public const int KOSTENARTEN = 15;
            public const int KOSTENBASEN = 16;
            public const int ERTRAGSARTEN = 17;
            public const int ERTRAGSBASEN = 18;
            public const int NUMMERN_TOOL = 19;
            public const int KOSTEN2KURS = 20;
            public const int ERTRAG2KURS = 21;
            public const int ANMELDUNG_PAUSCH = 22;
            public const int ZAHLPLAN = 23;
            public const int ERTRAG2ANM = 24;
            public const int PAUSCHAL = 25;
            public const int BANKEN = 26;
            public const int ERMGRUPPEN = 27;
            public const int SYSGROUP = 28;
            public const int SYSUSER = 29;
            public const int RBGRUPPEN = 30;
            public const int VERTRAG = 31;
            public const int ABSCHLAGSPLAN = 32;
            public const int ABRECHNUNG = 33;
            public const int STATISTIK = 34;
            public const int FREIE_RÄUME = 35;
            /// <summary>
            /// This is an alias, not its own number: TOOLREPORT and REPORTS are both 14, so code
            /// cannot tell them apart by value.
            /// </summary>
            public const int TOOLREPORT = REPORTS;
            public const int DOPPELBELEGUNG_RÄUME = 37;
            public const int STATISTIKÜBERSICHT = 38;
            public const int ZEITBUCH = 39;
            public const int VERANSTALTER = 40;
            public const int WV_EINSEHEN = 41;
            public const int WV_VERSENDEN = 42;
            public const int ADRESSEN = 43;
            public const int DOPPELTE_TEILNEHMER = 44;
            public const int DOPPELTE_DOZENTEN = 45;
            public const int DOPPELTE_FIRMEN = 46;
            public const int DOPPELBELEGUNG_DOZENTEN = 47;
            public const int FREIE_DOZENTEN = 48;
            public const int SCHULEN = 49;
            public const int DOPPELTE_RAEUME = 50;
            public const int KURSSTATISTIK = 51;
            public const int ARBEITSPLAENE = 52;
            public const int KONTAKT_TOOL = 53;
            public const int TERMINÜBERSICHT = 54;
            public const int TERMINPLANUNG = 55;
            public const int ZAHLFORMEN = 56;
            public const int COMBOBOXENVERW = 57;
            public const int THEMENVERW = 58;
            public const int ZUSATZFELDERVERW = 59;
            public const int KALENDER = 60;
            /// <summary>
            /// 36 fills the gap between FREIE_RÄUME (35) and DOPPELBELEGUNG_RÄUME (37), even though
            /// it is listed near the end.
            /// </summary>
            public const int LISSYINI = 36;
            public const int FIBU = 61;
            public const int BAMF = 62;
            public const int FERNWARTUNG = 63;
        }

        /// <summary>
        /// Most values repeat their member name. RECH_NUMMER holds "NUMMER", and MANDATREFERENZ
        /// holds the mixed-case "Mandatreferenz", so a lookup using the member name's spelling
        /// misses them.
        /// </summary>
        public static class NR
        {
            public const string INFOMA_NR = "INFOMA_NR";                  // Maske 'Teilnehmer'
            public const string KNR = "KNR";                      // Kursnummernkreis
            public const string RECH_NUMMER = "NUMMER";                      // Maske 'Rechnung' und 'Pauschalenansicht'
            public const string NUMMER_VER = "NUMMER_VER";                  // Maske 'Veranstalter'
            public const string TEILNP_NR = "TEILNP_NR";                    // Maske 'Teilnehmer'
            public const string TEILNF_PNR = "TEILNF_PNR";                   // Maske 'Teilnehmer'
            public const string DOZENTP_NR = "DOZENTP_NR";                   // Maske 'Dozent'
            public const string DOZENTF_PNR = "DOZENTF_PNR";                  // Maske 'Dozent'
            public const string VERANSTALTER_VNR = "VERANSTALTER_VNR";            // Maske 'Veranstalter'
            public const string FIRMA_FNR = "FIRMA_FNR";                    // Maske 'Firma'
            public const string VPROF_NR = "VPROF_NR";                     // Maske 'Verwaltungsprofil'
            public const string MANDATREFERENZ = "Mandatreferenz";        // Maske 'Mandat'
            public const string KSZCH_KOSTEN = "KSZCH_KOSTEN";               // Maske 'Kostenart'
            public const string KSZCH_ERTRAG = "KSZCH_ERTRAG";               // Maske 'Ertragsart'
            public const string ADR_DEBITOR = "ADR_DEBITOR";                        // Maske 'NummerVerwalten'
            public const string ADR_KREDITOR = "ADR_KREDITOR";                       // Maske 'NummerVerwalten'
        }

        /// <summary>
        /// Holds the same two texts as Doz2KursStatus.
        /// </summary>
        public static class Raum2KursStatus
        {
            public const string Zugeordnet = "Zugeordnet";            // Nach Insert default
            public const string ZuordnungAufgehoben = "Zuordnung aufgehoben";        // nur bei neu zugeordnet wieder löschen
        }

        /// <summary>
        /// The codes are the strings "0", "1" and "2", not numbers. They compare only against text:
        /// "1" matches Standard, but the int 1 does not.
        /// </summary>
        public static class TaxRates
        {
            public static class Code
            {
                public const string Zero = "0";
                public const string Standard = "1";
                public const string Reduced = "2";
            }
        }

        /// <summary>
        /// Storno holds the same text as BankkontenLogArt.Storno, and Gutschein holds the same text
        /// as Kurs.KursTyp.Gutschein. Ueberweisung stores "Überweisung" with an umlaut.
        /// </summary>
        public static class Zahlform
        {
            public const string Barzahlung = "Barzahlung";
            public const string Ueberweisung = "Überweisung";
            public const string Scheckzahlung = "Scheckzahlung";
            public const string Abbuchung = "Abbuchung";
            public const string Pauschal = "Pauschal";
            public const string Storno = "Storno";
            public const string Epayment = "Epayment";
            public const string Gutschein = "Gutschein";
            public const string Guthaben = "Guthaben";

            /// <summary>
            /// These are descriptive phrases, unlike the one-word payment forms above.
            /// </summary>
            public static class Info
            {
                public const string GuthabenZahlung = "Zahlung per Guthaben";
                public const string GuthabenGutschrift = "Gutschrift auf Guthabenkonto";
            }
        }
    }
}

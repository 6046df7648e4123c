/*
 * Maps one row of a table through ServiceStack OrmLite attributes. The row has an int key, a
 * string KURS, a nullable int DOZENT and well over a hundred nullable columns for fees, travel,
 * expenses, hotel, contract, print, approval and web or print display. Each property starts as
 * null, so a plain new DOZ_KURS() carries no value at all except ID = 0. Passing true to the
 * constructor instead fills most columns with non-null placeholders: 0 for numbers, an empty
 * string for text, Constants.MINDATE for dates, and a few fixed letter codes. The columns it skips
 * keep null until the caller assigns them.
 */
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;
using System;

namespace cyvivan.Connect.Privoria.Entities
{
    /// <summary>
    /// Each public property is one column, and its C# type fixes what the column can hold. Because
    /// the properties are nullable (string, short?, int?, double?, DateTime?), a missing value and
    /// a zero stay distinct.
    /// </summary>
    public class DOZ_KURS : IHasModifiedDate
    {
        /// <summary>
        /// Property initializers run before this body. With the default false every column
        /// therefore stays null, and with true the body overwrites most of them. Example: new
        /// DOZ_KURS(true).HONSATZ is 0 and its HONVDAT is Constants.MINDATE, while new
        /// DOZ_KURS().HONSATZ is null. Values assigned after construction win, since the body runs
        /// only once.
        /// </summary>
        public DOZ_KURS(bool withPrivoriaDefaultValues = false)
        {
            // Left untouched by this block, so still null even with true (ID stays 0): KURS,
            // LFDNR, DOZENT, BEARBEITER, BEARBDATUM, Zimmer, Tnl_Druck, Web_Druck, fk_angebot,
            // sp_angebot, vertrfreivon, vertrfreiam, honintern, sozpflicht_fk, sozpflicht_sp,
            // krit1 to krit16 and Vhscloudaktiv.
            if (withPrivoriaDefaultValues)
            {
                // Every numeric column gets the literal 0. For the short? columns such as
                // FAHRTFAKTOR the constant 0 converts implicitly, so no cast is needed.
                ZAHLNR = 0;
                HONFAKTOR = 0;
                HONSATZ = 0;
                FAHRTFAKTOR = 0;
                FAHRTENTFERNUNG = 0;
                FAHRTKMSATZ = 0;
                FAHRTDOPPELT = 0;
                SPESEN = 0;
                // Text columns get an empty string rather than null. String members such as Length
                // can then be read on objects built this way without a null check.
                SPESEN_GRD = "";
                HONBEZAHLT = 0;
                HONVORSCH = 0;
                // Unset dates use the shared Constants.MINDATE rather than null. A test for "no
                // date" must therefore accept both that constant and null, because objects built
                // with the default constructor carry null instead.
                HONVDAT = Constants.MINDATE;
                HON_BELEG = "";
                HAUPT = "";
                VERTRAG = "";
                // VERTRTAGE and VERTRDRUCK start as the code "F" rather than "". Abschlag_Sperre
                // and Kein_Vorschlag_Raumplan get the same code further down.
                VERTRTAGE = "F";
                VERTRDRUCK = "F";
                DRUCKDAT = Constants.MINDATE;
                DRUCKTAGE = "";
                HONORG = 0;
                HONORG2 = 0;
                BESPRECH = Constants.MINDATE;
                ABGESCHL = "";
                ZURUECK = Constants.MINDATE;
                Info = "";
                PROGHEFT = "";
                ABWAUFWANDKTO = "";
                ABWAUFWANDKST = "";
                HONORARBEZ = "";
                // TYP is the only column set to "D". Every other text column in this block gets
                // either "" or "F".
                TYP = "D";
                Essen = "";
                Uebern = "";
                HonMonatsweise = "";
                Kontrolle = "";
                KontrolleAm = Constants.MINDATE;
                KontrolleVon = "";
                AenderungRP = "";
                AenderungRPAm = Constants.MINDATE;
                AenderungRPVon = "";
                // Hon_Frei_Datum gets MINDATE and its partner Hon_Frei_Bearb gets "", so a
                // date/user pair starts empty together. The same holds for
                // KontrolleAm/KontrolleVon and AenderungRPAm/AenderungRPVon.
                Hon_Frei_Datum = Constants.MINDATE;
                Hon_Frei_Bearb = "";
                Abschlag_Sperre = "F";
                Uebern_von = Constants.MINDATE;
                Uebern_bis = Constants.MINDATE;
                Fruehstueck = "";
                Anreise_am = Constants.MINDATE;
                Anreise_um = "";
                Anreise_info = "";
                Abreise_am = Constants.MINDATE;
                Abreise_um = "";
                Abreise_info = "";
                Hotel_name1 = "";
                Hotel_name2 = "";
                Hotel_name3 = "";
                Hotel_name4 = "";
                // Hotel_nr and zimmertyp are int? and get 0, and Hotel_preis is double? and also
                // gets 0. The hotel block from Hotel_name1 to hotel_beztn is filled as a whole,
                // while the separate Zimmer column is left null.
                Hotel_nr = 0;
                Hotel_von = Constants.MINDATE;
                Hotel_bis = Constants.MINDATE;
                Hotel_info = "";
                Hotel_preis = 0;
                Hotel_bez = "";
                Hotel_bearb = "";
                Hotel_bearbdat = Constants.MINDATE;
                zimmertyp = 0;
                dzname = "";
                raucher = "";
                hotel_beztn = "";
                hn_status = "";
                fk_status = "";
                sp_status = "";
                // Only ho_angebot gets a default. fk_angebot and sp_angebot keep null even with
                // defaults enabled, whereas all three status columns hn_status, fk_status and
                // sp_status get "".
                ho_angebot = 0;
                Tnl_Rueck = Constants.MINDATE;
                // mwst_h, mwst_f and mwst_s are int?, so they hold whole numbers only. Each starts
                // at 0.
                mwst_h = 0;
                mwst_f = 0;
                mwst_s = 0;
                rchg_nr = "";
                rchg_datum = Constants.MINDATE;
                keinhonorar = "";
                Kein_Vorschlag_Raumplan = "F";
                druckvon = "";
                // vertrversand and Vertrag_Freigabe_Am are defaulted here, but the separate
                // vertrfreiam/vertrfreivon pair is not.
                vertrversand = Constants.MINDATE;
                vertrversandvon = "";
                zurueckvon = "";
                tnl_rueckvon = "";
                externeinfo = "";
                interneinfo = "";
                ohneanztnl = "";
                nofeedback = "";
                webdarst = "";
                progheftdarst = "";
                webtitel = "";
                webtiteltext = "";
                webberuf = "";
                webberuftext = "";
                progtitel = "";
                progtiteltext = "";
                progberuf = "";
                progberuftext = "";
                internes_hon = "";
                ohnedozfoto = "";
                isleiter = "";
                art = "";
                zielinfo = "";
                rv_inps = Constants.MINDATE;
                ab_inps = Constants.MINDATE;
                // abw_tage and honitalienkey are int?, while inailgrundlage is double?. All three
                // start at 0.
                abw_tage = 0;
                honitalienkey = 0;
                inailgrundlage = 0;
                // The three release dates Freigabe_Bis_H, Freigabe_Bis_F and Freigabe_Bis_S are
                // set independently. Nothing relates them to one another.
                Freigabe_Bis_H = Constants.MINDATE;
                Freigabe_Bis_F = Constants.MINDATE;
                Freigabe_Bis_S = Constants.MINDATE;
                Vertrag_Freigabe_Am = Constants.MINDATE;
                Vertrag_Freigabe_Von = "";
                Vertrag_Aend = "";
                Fachgebietsleitung = "";
                Projektleitung = "";
                Stadtbereichsleitung = "";
                Reklamation_Dat = Constants.MINDATE;
                Reklamation_Von = "";
                Progquali = "";
                Progqualitext = "";
                Progqualidoz = 0;
                Webquali = "";
                Webqualitext = "";
                Webqualidoz = 0;
                Honsatzprotag = 0;
                Registrantkey = "";
                Webinarlink = "";
            }
        }

        /// <summary>
        /// ID is the single primary key and a non-nullable int, so unlike every other column it is
        /// 0 rather than null on a new object. There is no AutoIncrement attribute, so the value on
        /// the object is the one that gets inserted.
        /// </summary>
        [Required]
        [PrimaryKey]
        public int ID { get; set; } = 0;
        /// <summary>
        /// TYP stays null unless the constructor is given true, in which case it is "D".
        /// </summary>
        public string TYP { get; set; } = null;
        public string KURS { get; set; } = null;
        /// <summary>
        /// LFDNR (short?) and DOZENT (int?) are never defaulted. They stay null until assigned,
        /// whichever constructor argument is used.
        /// </summary>
        public short? LFDNR { get; set; } = null;
        public int? DOZENT { get; set; } = null;
        public double? ZAHLNR { get; set; } = null;
        public double? HONFAKTOR { get; set; } = null;
        public double? HONSATZ { get; set; } = null;
        /// <summary>
        /// FAHRTFAKTOR, FAHRTENTFERNUNG and FAHRTDOPPELT are short?, so they hold at most 32767.
        /// The other travel and expense amounts are double?.
        /// </summary>
        public short? FAHRTFAKTOR { get; set; } = null;
        public short? FAHRTENTFERNUNG { get; set; } = null;
        public double? FAHRTKMSATZ { get; set; } = null;
        public short? FAHRTDOPPELT { get; set; } = null;
        public double? SPESEN { get; set; } = null;
        public string SPESEN_GRD { get; set; } = null;
        public double? HONBEZAHLT { get; set; } = null;
        public double? HONVORSCH { get; set; } = null;
        public DateTime? HONVDAT { get; set; } = null;
        public string HON_BELEG { get; set; } = null;
        public string HAUPT { get; set; } = null;
        public string VERTRAG { get; set; } = null;
        public string VERTRTAGE { get; set; } = null;
        public string VERTRDRUCK { get; set; } = null;
        /// <summary>
        /// BEARBEITER and BEARBDATUM get no default from the constructor and stay null until
        /// assigned.
        /// </summary>
        public string BEARBEITER { get; set; } = null;
        public DateTime? BEARBDATUM { get; set; } = null;
        public DateTime? DRUCKDAT { get; set; } = null;
        public string DRUCKTAGE { get; set; } = null;
        public double? HONORG { get; set; } = null;
        public double? HONORG2 { get; set; } = null;
        public DateTime? BESPRECH { get; set; } = null;
        public string ABGESCHL { get; set; } = null;
        public DateTime? ZURUECK { get; set; } = null;
        public string ABWAUFWANDKTO { get; set; } = null;
        public string ABWAUFWANDKST { get; set; } = null;
        public string HONORARBEZ { get; set; } = null;
        public string Essen { get; set; } = null;
        public DateTime? Uebern_von { get; set; } = null;
        public DateTime? Uebern_bis { get; set; } = null;
        /// <summary>
        /// Zimmer is not touched by the constructor, unlike the neighbouring Uebern_von, Uebern_bis
        /// and Uebern.
        /// </summary>
        public string Zimmer { get; set; } = null;
        public string Uebern { get; set; } = null;
        public string Info { get; set; } = null;
        public string PROGHEFT { get; set; } = null;
        public string HonMonatsweise { get; set; } = null;
        public string Kontrolle { get; set; } = null;
        public DateTime? KontrolleAm { get; set; } = null;
        public string KontrolleVon { get; set; } = null;
        public string AenderungRP { get; set; } = null;
        public DateTime? AenderungRPAm { get; set; } = null;
        public string AenderungRPVon { get; set; } = null;
        public string Abschlag_Sperre { get; set; } = null;
        public DateTime? Hon_Frei_Datum { get; set; } = null;
        public string Hon_Frei_Bearb { get; set; } = null;
        public string Fruehstueck { get; set; } = null;
        public DateTime? Anreise_am { get; set; } = null;
        public string Anreise_um { get; set; } = null;
        public string Anreise_info { get; set; } = null;
        public DateTime? Abreise_am { get; set; } = null;
        public string Abreise_um { get; set; } = null;
        public string Abreise_info { get; set; } = null;
        public string Hotel_name1 { get; set; } = null;
        public string Hotel_name2 { get; set; } = null;
        public string Hotel_name3 { get; set; } = null;
        public string Hotel_name4 { get; set; } = null;
        public int? Hotel_nr { get; set; } = null;
        public DateTime? Hotel_von { get; set; } = null;
        public DateTime? Hotel_bis { get; set; } = null;
        public string Hotel_info { get; set; } = null;
        public double? Hotel_preis { get; set; } = null;
        public string Hotel_bez { get; set; } = null;
        public string Hotel_bearb { get; set; } = null;
        public DateTime? Hotel_bearbdat { get; set; } = null;
        public string hn_status { get; set; } = null;
        public string fk_status { get; set; } = null;
        public string sp_status { get; set; } = null;
        /// <summary>
        /// Tnl_Rueck is defaulted to MINDATE but Tnl_Druck is not. Web_Druck is an int? rather than
        /// a date.
        /// </summary>
        public DateTime? Tnl_Druck { get; set; } = null;
        public DateTime? Tnl_Rueck { get; set; } = null;
        public int? Web_Druck { get; set; } = null;
        public double? ho_angebot { get; set; } = null;
        public double? fk_angebot { get; set; } = null;
        public double? sp_angebot { get; set; } = null;
        public int? mwst_h { get; set; } = null;
        public int? mwst_f { get; set; } = null;
        public int? mwst_s { get; set; } = null;
        public string keinhonorar { get; set; } = null;
        public DateTime? vertrversand { get; set; } = null;
        public string druckvon { get; set; } = null;
        public string vertrversandvon { get; set; } = null;
        public string zurueckvon { get; set; } = null;
        public string tnl_rueckvon { get; set; } = null;
        public string externeinfo { get; set; } = null;
        public string interneinfo { get; set; } = null;
        public string ohneanztnl { get; set; } = null;
        public string webdarst { get; set; } = null;
        public string progheftdarst { get; set; } = null;
        public string webtitel { get; set; } = null;
        public string webtiteltext { get; set; } = null;
        public string webberuf { get; set; } = null;
        public string webberuftext { get; set; } = null;
        public string progtitel { get; set; } = null;
        public string progtiteltext { get; set; } = null;
        public string progberuf { get; set; } = null;
        public string progberuftext { get; set; } = null;
        public string vertrfreivon { get; set; } = null;
        public DateTime? vertrfreiam { get; set; } = null;
        public string nofeedback { get; set; } = null;
        public string honintern { get; set; } = null;
        public string internes_hon { get; set; } = null;
        /// <summary>
        /// sozpflicht_fk and sozpflicht_sp, like honintern above, have no default and stay null.
        /// </summary>
        public string sozpflicht_fk { get; set; } = null;
        public string sozpflicht_sp { get; set; } = null;
        public int? zimmertyp { get; set; } = null;
        public string dzname { get; set; } = null;
        public string raucher { get; set; } = null;
        public string hotel_beztn { get; set; } = null;
        /// <summary>
        /// krit1 to krit16 are sixteen independent string columns. None of them is set by the
        /// constructor.
        /// </summary>
        public string krit1 { get; set; } = null;
        public string krit2 { get; set; } = null;
        public string krit3 { get; set; } = null;
        public string krit4 { get; set; } = null;
        public string krit5 { get; set; } = null;
        public string krit6 { get; set; } = null;
        public string krit7 { get; set; } = null;
        public string krit8 { get; set; } = null;
        public string krit9 { get; set; } = null;
        public string krit10 { get; set; } = null;
        public string krit11 { get; set; } = null;
        public string krit12 { get; set; } = null;
        public string krit13 { get; set; } = null;
        public string krit14 { get; set; } = null;
        public string krit15 { get; set; } = null;
        public string krit16 { get; set; } = null;
        public string art { get; set; } = null;
        public string ohnedozfoto { get; set; } = null;
        public string isleiter { get; set; } = null;
        public DateTime? rchg_datum { get; set; } = null;
        public string rchg_nr { get; set; } = null;
        public string zielinfo { get; set; } = null;
        public DateTime? rv_inps { get; set; } = null;
        public int? honitalienkey { get; set; } = null;
        public double? inailgrundlage { get; set; } = null;
        public DateTime? ab_inps { get; set; } = null;
        public int? abw_tage { get; set; } = null;
        public string Vertrag_Aend { get; set; } = null;
        public DateTime? Freigabe_Bis_H { get; set; } = null;
        public DateTime? Freigabe_Bis_F { get; set; } = null;
        public DateTime? Freigabe_Bis_S { get; set; } = null;
        public DateTime? Vertrag_Freigabe_Am { get; set; } = null;
        public string Vertrag_Freigabe_Von { get; set; } = null;
        public string Fachgebietsleitung { get; set; } = null;
        public string Projektleitung { get; set; } = null;
        public string Stadtbereichsleitung { get; set; } = null;
        public DateTime? Reklamation_Dat { get; set; } = null;
        public string Reklamation_Von { get; set; } = null;
        public string Webquali { get; set; } = null;
        public string Webqualitext { get; set; } = null;
        public int? Webqualidoz { get; set; } = null;
        public string Progquali { get; set; } = null;
        public string Progqualitext { get; set; } = null;
        public int? Progqualidoz { get; set; } = null;
        /// <summary>
        /// Honsatzprotag is a double? separate from HONSATZ, and each starts at 0 with defaults
        /// enabled.
        /// </summary>
        public double? Honsatzprotag { get; set; } = null;
        public string Registrantkey { get; set; } = null;
        public string Webinarlink { get; set; } = null;
        public string Kein_Vorschlag_Raumplan { get; set; } = null;
        /// <summary>
        /// Vhscloudaktiv is the last column and has no default, so it is null on every new object
        /// until set.
        /// </summary>
        public string Vhscloudaktiv { get; set; } = null;
    }
}

/*
 * Row entity mapped through ServiceStack's data annotations, with a required integer primary key
 * ID, a date, start and end times and many optional columns. It carries both stamp pairs, and the
 * creation pair is stored under the columns erfasstam and erfasstvon. CalcMinutes is its only
 * method: it fills MINUTEN from the two time fields, so call it after ZEIT_BEG and ZEIT_ENDE are
 * set and before MINUTEN is read or saved.
 */
using ServiceStack.DataAnnotations;
using System;
using System.Diagnostics.CodeAnalysis;



namespace cyvivan.Connect.Privoria.Entities
{
    public class KURSTAGE : IHasCreatedDate
    {

        /// <summary>
        /// Recomputes MINUTEN from scratch on each call; the auto-properties do not update it when
        /// the times change, and PAUSE is not deducted.
        /// </summary>
        public void CalcMinutes()
        {
            // If either time is missing the result is 0. Otherwise the full DateTimes are
            // subtracted, so their date parts count too: 08:00 to 09:30 on the same day gives 90,
            // and an end before the start gives a negative value such as -30.
            var Calc = ZEIT_ENDE == null || ZEIT_BEG == null
                        ? 0D
                        : ((DateTime)ZEIT_ENDE).Subtract((DateTime)ZEIT_BEG).TotalMinutes;
            // The cast to short drops any fraction toward zero, so 45.5 minutes becomes 45; spans
            // beyond the short range of 32767 minutes, about 22.7 days, do not fit.
            this.MINUTEN = (short)Calc;
        }

        /// <summary>
        /// ServiceStack treats ID as this table's primary key and as a required column.
        /// </summary>
        [Required]
        [PrimaryKey]
        public int ID { get; set; }
        public string KNR { get; set; }
        public DateTime? DATUM { get; set; }
        public DateTime? ZEIT_BEG { get; set; }
        public DateTime? ZEIT_ENDE { get; set; }
        public string ORT { get; set; }
        public int? DNR { get; set; }
        public string BEARBEITER { get; set; }
        public DateTime? BEARBDATUM { get; set; }
        public string AUSF { get; set; }
        public short? MINUTEN { get; set; }
        public short? PAUSE { get; set; }
        public string MEDIEN1 { get; set; }
        public string MEDIEN2 { get; set; }
        public string MEDIEN3 { get; set; }
        public string MEDIEN4 { get; set; }
        public string MEDIEN5 { get; set; }
        public string MEDIEN6 { get; set; }
        public string MEDIEN7 { get; set; }
        public string MEDIEN8 { get; set; }
        public string MEDIEN9 { get; set; }
        public double? HONORARBETRAG { get; set; }
        public double? HONORARUE { get; set; }
        public int? WOTAG { get; set; }
        public string TEXT { get; set; }
        public int? QualiID { get; set; }
        public int? FachID { get; set; }
        public int? DeputatID { get; set; }
        public string ih_zeitinfo { get; set; }
        public string ih_angebotinfo { get; set; }
        public string gh_versendung { get; set; }
        public double? kosten { get; set; }
        public int? bestuhlungid { get; set; }
        public int? il_level { get; set; }
        public int? il_stufe { get; set; }
        public int? il_unit { get; set; }
        public string il_anw_ok { get; set; }
        public int? karenzvor { get; set; }
        public int? karenznach { get; set; }
        public string raumzugriff { get; set; }
        public string rzbearbeiter { get; set; }
        public DateTime? rzbearbdatum { get; set; }
        public string ktbearbeitet { get; set; }
        public string progresscheck { get; set; }
        public string hausarbeit { get; set; }
        public string unterrichtsinhalt { get; set; }
        public string themen { get; set; }
        public string keypoint { get; set; }
        /// <summary>
        /// Maps the interface's creation timestamp onto the erfasstam column; erfasstvon below does
        /// the same for the author.
        /// </summary>
        [Alias("erfasstam")]
        public DateTime? ERSTELLTAM { get; set; }
        [Alias("erfasstvon")]
        public string ERSTELLTVON { get; set; }
        public string medientext { get; set; }
        public string klassenbuchtext { get; set; }
        public string geprueft { get; set; }
        public string geprueftvon { get; set; }
        public DateTime? geprueftam { get; set; }
        public int? klassenbuchueok { get; set; }
        public double? klassenbuchabwue { get; set; }
        public string klassenbuchgrund { get; set; }
        public string keine_raum_ue { get; set; }
        public string ranzprognoanz { get; set; }
        public string ranzprogktbem { get; set; }
        public string ranzprogkttit { get; set; }
        public string ranzprogkttxt { get; set; }
        public string bewirtung { get; set; }
        public DateTime? pausebeginn { get; set; }
        public string bestuhlung { get; set; }
        public DateTime? rechnungseingang { get; set; }
    }
}

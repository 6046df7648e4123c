/*
 * Maps Rechnung rows for OrmLite, with the caller-set key Id stored in the column ID. Through Id,
 * the class implements ServiceStack's IHasId<int>. Aliases store ERSTELLTAM and ERSTELLTVON in the
 * columns Eingetragenam and Eingetragenvon.
 */
using System;
using System.Diagnostics;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.Privoria.Entities
{
    /// <summary>
    /// Builds the debugger view from Id, Belegid and Betrag. For example, Id 5, Belegid 12 and
    /// Betrag 30.5 show as Id = 5, BelegId= 12: 30.5€.
    /// </summary>
    [DebuggerDisplay("Id = {Id}, BelegId= {Belegid}: {Betrag}€")]
    public class Rechnung : IHasModifiedDate, IHasId<int>, IHasCreatedDate
    {
        /// <summary>
        /// Required with no AutoIncrement means the caller assigns Id, and Alias fixes the column
        /// name as upper-case ID.
        /// </summary>
        [Required, PrimaryKey]
        [Alias("ID")]
        public int Id { get; set; } //not nullable

        public int? Zahlnummer { get; set; }
        public int? Belegid { get; set; }
        public string Typ { get; set; }
        public double? Betrag { get; set; }
        public DateTime? Datum { get; set; }
        [Alias("Bearbeiter")]
        public string BEARBEITER { get; set; }
        [Alias("Bearbdatum")]
        public DateTime? BEARBDATUM { get; set; }
        public string Bemerkung { get; set; }
        public string Gebucht { get; set; }
        public double? Mwstbetrag { get; set; }
        public int? Refrchg { get; set; }
        public string Belegnummer { get; set; }
        [Alias("Eingetragenam")]
        public DateTime? ERSTELLTAM { get; set; }
        [Alias("Eingetragenvon")]
        public string ERSTELLTVON { get; set; }
        public double? Fibu_Betrag { get; set; }
        public string Fibu { get; set; }
        public int? Abw_Nr { get; set; }
        public int? Zpf { get; set; }
        public string Anrede { get; set; }
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string Name3 { get; set; }
        public string Strasse { get; set; }
        public string Ort { get; set; }
        public string Nation { get; set; }
        public string Pers_Nr { get; set; }
        public string Kassenz { get; set; }
    }
}

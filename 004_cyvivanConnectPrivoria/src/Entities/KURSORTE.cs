/*
 * Maps a table keyed by the int NR through ServiceStack OrmLite attributes. Its nullable columns
 * cover address and contact data, room details, caretakers, capacity, cost and rent rates, seven
 * availability periods, barrier-free texts and sixteen krit columns. Every column starts as null
 * except NR, which starts at 0 and is not generated because there is no AutoIncrement attribute.
 * The creation date property ERSTELLTAM is read from and written to the column ErstelltDatum
 * through an Alias.
 */
using ServiceStack.DataAnnotations;
using System;

namespace cyvivan.Connect.Privoria.Entities
{
    public class KURSORTE : IHasCreatedDate, IHasModifiedDate
    {
        [Required]
        [PrimaryKey]
        public int NR { get; set; } = 0;
        public string ORT { get; set; } = null;
        public string STRASSE { get; set; } = null;
        public string TELEFON { get; set; } = null;
        public string FAX { get; set; } = null;
        public string BEZ { get; set; } = null;
        public string SCHULE { get; set; } = null;
        public string STOCK { get; set; } = null;
        public string RAUM_NR { get; set; } = null;
        public string MKTEXT { get; set; } = null;
        /// <summary>
        /// PLATZ and FER_KAL are short?, so they hold at most 32767, while QM is double?.
        /// </summary>
        public short? PLATZ { get; set; } = null;
        public double? QM { get; set; } = null;
        public short? FER_KAL { get; set; } = null;
        /// <summary>
        /// Costs come in several bases: KOST_TAG and KOST_STD here, and kost_htstd, kost_abend and
        /// kost_pauschal later. Rents come likewise as MieteUE, MieteTag, miethtue, mietabend and
        /// mietepauschal. All of these are independent double? columns, and kost_mwst is an int?.
        /// </summary>
        public double? KOST_TAG { get; set; } = null;
        public double? KOST_STD { get; set; } = null;
        /// <summary>
        /// HAUSMEISTER1 to HAUSMEISTER3 are declared here, and Hausmeister4 with the int?
        /// HausmAdrNr appears further down.
        /// </summary>
        public string HAUSMEISTER1 { get; set; } = null;
        public string HAUSMEISTER2 { get; set; } = null;
        public string HAUSMEISTER3 { get; set; } = null;
        public string AUSSENSTELLE { get; set; } = null;
        public string PROGHEFT1 { get; set; } = null;
        public string PROGHEFT2 { get; set; } = null;
        public string DOPPEL { get; set; } = null;
        public string BEARBEITER { get; set; } = null;
        public DateTime? BEARBDATUM { get; set; } = null;
        public string MOBILTEL { get; set; } = null;
        public int? GEBAEUDE_LFDNR { get; set; } = null;
        public string INFO { get; set; } = null;
        public string HINWEIS { get; set; } = null;
        public string EigenerRaum { get; set; } = null;
        public string VerweisWWW { get; set; } = null;
        /// <summary>
        /// Freivon1..7 and Freibis1..7 are seven slots paired only by number, so Freivon3 goes with
        /// Freibis3. Nothing here links or validates a pair, so a slot may hold a start without an
        /// end.
        /// </summary>
        public DateTime? Freivon1 { get; set; } = null;
        public DateTime? Freivon2 { get; set; } = null;
        public DateTime? Freivon3 { get; set; } = null;
        public DateTime? Freivon4 { get; set; } = null;
        public DateTime? Freivon5 { get; set; } = null;
        public DateTime? Freivon6 { get; set; } = null;
        public DateTime? Freivon7 { get; set; } = null;
        public DateTime? Freibis1 { get; set; } = null;
        public DateTime? Freibis2 { get; set; } = null;
        public DateTime? Freibis3 { get; set; } = null;
        public DateTime? Freibis4 { get; set; } = null;
        public DateTime? Freibis5 { get; set; } = null;
        public DateTime? Freibis6 { get; set; } = null;
        public DateTime? Freibis7 { get; set; } = null;
        public int? FreiFerkal { get; set; } = null;
        public double? MieteUE { get; set; } = null;
        public double? MieteTag { get; set; } = null;
        public string Bemerkung { get; set; } = null;
        /// <summary>
        /// The Alias maps ERSTELLTAM to the column ErstelltDatum. KURSE reaches the same column
        /// name through an ignored wrapper property instead.
        /// </summary>
        [Alias("ErstelltDatum")]
        public DateTime? ERSTELLTAM { get; set; } = null;
        public string ERSTELLTVON { get; set; } = null;
        public string Internet { get; set; } = null;
        public string EMail { get; set; } = null;
        public string Hausmeister4 { get; set; } = null;
        public int? HausmAdrNr { get; set; } = null;
        public string NichtVerfuegbar { get; set; } = null;
        public string Art { get; set; } = null;
        public string AnfahrtBeschreibung { get; set; } = null;
        public string AnfahrtLink { get; set; } = null;
        /// <summary>
        /// krit1 to krit6 are declared here and krit7 to krit16 further down. All sixteen are plain
        /// strings.
        /// </summary>
        public string krit1 { get; set; } = null;
        public string krit2 { get; set; } = null;
        public string krit3 { get; set; } = null;
        public string krit4 { get; set; } = null;
        public string krit5 { get; set; } = null;
        public string krit6 { get; set; } = null;
        public string lasa_barriere { get; set; } = null;
        public string warnhinweis { get; set; } = null;
        /// <summary>
        /// mktext_bf, strasse_bf and ort_bf are separate columns beside MKTEXT, STRASSE and ORT.
        /// Nothing here keeps them in step.
        /// </summary>
        public string mktext_bf { get; set; } = null;
        public string strasse_bf { get; set; } = null;
        public string ort_bf { get; set; } = null;
        public int? mandant { get; set; } = null;
        public string bezgrafik { get; set; } = null;
        public string nichtweb { get; set; } = null;
        public string raumreservgesperrt { get; set; } = null;
        public string einzugsbereich { get; set; } = null;
        public int? heizungzone { get; set; } = null;
        public string barrierefrei { get; set; } = null;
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
        public double? kost_pauschal { get; set; } = null;
        public double? mietepauschal { get; set; } = null;
        public string lasa_barrieretxt { get; set; } = null;
        public int? tuerzone { get; set; } = null;
        public string ranzprognoanz { get; set; } = null;
        public string region { get; set; } = null;
        /// <summary>
        /// rvvermieter, rvsatz and rvsatzart are an int?, a double? and an int? respectively. No
        /// code here ties them together.
        /// </summary>
        public int? rvvermieter { get; set; } = null;
        public double? rvsatz { get; set; } = null;
        public int? rvsatzart { get; set; } = null;
        public string mf_zulassnr { get; set; } = null;
        public double? kost_htstd { get; set; } = null;
        public double? kost_abend { get; set; } = null;
        public double? miethtue { get; set; } = null;
        public double? mietabend { get; set; } = null;
        public int? kost_mwst { get; set; } = null;
        public string mietbar { get; set; } = null;
        public string progheft3 { get; set; } = null;
    }
}

/*
 * Maps a table keyed by the string NR through ServiceStack OrmLite attributes. Its nullable
 * columns cover dates, place, fees, participant counts, accounting keys, texts and web settings,
 * and two of them, Kursinfo and Webinfostream, are byte arrays. There is no constructor, so every
 * column of a new object is null. The creation date is stored in ErstelltDatum, and ERSTELLTAM is
 * an unmapped wrapper over it, so both names read and write the same value.
 */
using ServiceStack.DataAnnotations;
using System;

namespace cyvivan.Connect.Privoria.Entities
{
    public class KURSE : IHasCreatedDate, IHasModifiedDate
    {
        /// <summary>
        /// NR is a string primary key with no generation attribute, so the value set on the object
        /// is the key that gets inserted.
        /// </summary>
        [Required]
        [PrimaryKey]
        public string NR { get; set; } = null;
        public string TYP { get; set; } = null;
        /// <summary>
        /// BEGINN_DAT and ENDE_DAT are dates, while BEGINN and ENDE further down are separate
        /// string columns. Nothing here keeps the two pairs consistent.
        /// </summary>
        public DateTime? BEGINN_DAT { get; set; } = null;
        public DateTime? ENDE_DAT { get; set; } = null;
        public string ORT { get; set; } = null;
        public DateTime? ANM_ENDE { get; set; } = null;
        public string DAUER { get; set; } = null;
        public string FOLGEKURS { get; set; } = null;
        public string AUSSENST { get; set; } = null;
        public string SEMESTER { get; set; } = null;
        public string AUSFALL { get; set; } = null;
        public string FACHB_DVV { get; set; } = null;
        public string KURZBEZ { get; set; } = null;
        public string BEGINN { get; set; } = null;
        public string ENDE { get; set; } = null;
        /// <summary>
        /// GEBUEHR, GEB_KIND and GEB_ZUSKIND are decimal?, whereas the amounts in DOZ_KURS and
        /// KURSORTE are double?, so fee values keep exact decimal digits.
        /// </summary>
        public decimal? GEBUEHR { get; set; } = null;
        /// <summary>
        /// TEIL_MAX, TEIL_MIN, TEIL_AKT and TEIL_WART are independent nullable ints. No code here
        /// keeps TEIL_AKT between TEIL_MIN and TEIL_MAX.
        /// </summary>
        public int? TEIL_MAX { get; set; } = null;
        public int? TEIL_MIN { get; set; } = null;
        public int? TEIL_AKT { get; set; } = null;
        public int? TEIL_WART { get; set; } = null;
        public string KURS_ART { get; set; } = null;
        public string KART_KEY { get; set; } = null;
        public string KOOP_KEY { get; set; } = null;
        public string ANRECHEN { get; set; } = null;
        public double? STUNDENANZ { get; set; } = null;
        public string FIBUKTO_1 { get; set; } = null;
        public string FIBUKTO_2 { get; set; } = null;
        public string FIBUKTO_3 { get; set; } = null;
        public string BEARBEITER { get; set; } = null;
        public DateTime? BEARBDATUM { get; set; } = null;
        public string BIS_MAX { get; set; } = null;
        public string FIBUKOST_1 { get; set; } = null;
        public string FIBUKOST_2 { get; set; } = null;
        public string FIBUKOST_3 { get; set; } = null;
        public string VORG_KURS { get; set; } = null;
        public string ABW_ANRECHEN { get; set; } = null;
        public string HPM { get; set; } = null;
        public string TITEL { get; set; } = null;
        public string VORSPANN { get; set; } = null;
        public string NACHSPANN { get; set; } = null;
        public string INDIVIDTERMINE { get; set; } = null;
        public string MATERIAL { get; set; } = null;
        public string INFO { get; set; } = null;
        /// <summary>
        /// Kursinfo holds raw bytes, separate from the INFO string. Webinfostream likewise sits
        /// next to WebInfo.
        /// </summary>
        public byte[] Kursinfo { get; set; } = null;
        public decimal? GEB_KIND { get; set; } = null;
        public decimal? GEB_ZUSKIND { get; set; } = null;
        public string InternetAktiv { get; set; } = null;
        public DateTime? InternetVon { get; set; } = null;
        public DateTime? InternetBis { get; set; } = null;
        public double? AlterVon { get; set; } = null;
        public double? AlterBis { get; set; } = null;
        public DateTime? ErstelltDatum { get; set; } = null;

        /// <summary>
        /// [Ignore] stops OrmLite from treating ERSTELLTAM as a column of its own, so only
        /// ErstelltDatum is read and written. Setting ERSTELLTAM = x sets ErstelltDatum = x, and
        /// reading it returns ErstelltDatum.
        /// </summary>
        [Ignore]
        public DateTime? ERSTELLTAM
        {
            get { return ErstelltDatum; }
            set { ErstelltDatum = value; }
        }

        public string ERSTELLTVON { get; set; } = null;
        public string WebInfo { get; set; } = null;
        public byte[] Webinfostream { get; set; } = null;
        public int? WebFlags { get; set; } = null; 
        public string TerminDarstWeb { get; set; } = null;
        public string GebuehrErgaenzText { get; set; } = null;
        public string KeineWebAnmeld { get; set; } = null;
        public string websuchbegriffe { get; set; } = null;
    }
}

/*
 * Extends an ERTRAG2KURS row with the columns of its revenue definition, such as label, type,
 * price, VAT and accounts. It converts back to the plain row types through ServiceStack's
 * ConvertTo, which copies properties by matching name.
 */
using ServiceStack;

namespace cyvivan.Connect.LISSY
{
    public class Ertrag2KursDetails : ERTRAG2KURS, IErtrag
    {
        public int? EBAS_ID { get; set; }
        public string ERTRAG_BEZ { get; set; }
        public string ERTRAG_TYP { get; set; }
        public decimal? ERTRAG_PREIS { get; set; }
        public decimal? ERTRAG_MWST { get; set; }
        public string ERTRAG_VOR { get; set; }
        public string ERTRAG_VORTYP { get; set; }
        public string ERTRAG_STELLE { get; set; }
        public string ERTRAG_IMMER { get; set; }
        public string ERTRAG_NIE { get; set; }
        public short? ERTRAG_STUFE { get; set; }
        public string SK { get; set; }
        public string KST { get; set; }
        public string KT { get; set; }
        public string ERTRAG_NEUTRAL { get; set; }
        public int? ERTRAG_MWST_ID { get; set; }
        public string ERTRAG_AKTIV { get; set; }

        /// <summary>
        /// MemberwiseClone is shallow: value fields are copied, while reference-type properties
        /// point to the same objects as the original.
        /// </summary>
        public override IErtrag Clone() => MemberwiseClone() as IErtrag;

        public ERTRAG2KURS ToErtrag2Kurs() => this.ConvertTo<ERTRAG2KURS>();
        public ERTRAG2KURS_ABW ToErtrag2KursAbw() => this.ConvertTo<ERTRAG2KURS_ABW>();

        public override string ToString()
        {
            // EBAS and PREIS are inherited from ERTRAG2KURS; the :C format renders PREIS in the
            // current culture's currency format.
            return $"{ERTRAG_BEZ}: {EBAS} x {PREIS:C}";
        }
    }
}

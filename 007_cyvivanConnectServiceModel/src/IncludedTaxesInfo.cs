/*
 * One tax contained in a fee: position, tax rate id, percentage, name and amount.
 */
using System;

namespace cyvivan.Connect.ServiceModel
{
    public class IncludedTaxesInfo : ICloneable<IncludedTaxesInfo>
    {
        public int Pos { get; set; }
        public string TaxRateId { get; set; }
        public decimal Percentage { get; set; }
        public string Name { get; set; }
        public decimal Amount { get; set; }



        /// <summary>
        /// MemberwiseClone makes a shallow copy, and since every field is a value type or an
        /// immutable string, the copy is independent of its source.
        /// </summary>
        public IncludedTaxesInfo Clone() => this.MemberwiseClone() as IncludedTaxesInfo;
    }
}

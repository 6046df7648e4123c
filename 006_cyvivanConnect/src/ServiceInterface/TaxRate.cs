/*
 * Holds one tax rate: its percentage, name and active flag, plus an optional validity window.
 */
using System;

namespace cyvivan.Connect.ServiceInterface
{
    public class TaxRate
    {
        public int Id { get; set; }

        public string TaxRateId { get; set; }

        public decimal Percentage { get; set; }

        public string Name { get; set; }

        public bool Active { get; set; }

        public DateTime? ValidFrom { get; set; }

        public DateTime? ValidTo { get; set; }

    }
}

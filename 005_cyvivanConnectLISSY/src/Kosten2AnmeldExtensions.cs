namespace cyvivan.Connect.LISSY
{
    public static class Kosten2AnmeldExtensions
    {
        /// <summary>
        /// Prüft, ob die Kosten dem Dozenten noch in Rechnung gestellt werden müssen.
        /// </summary>
        /// <param name="k2a"></param>
        /// <returns>True, wenn die Kosten noch nicht als bezahlt markiert oder storniert sind.</returns>
        public static bool IsOutstanding(this KOSTEN2ANMELD k2a)
        {
            // A row counts as outstanding when it is neither marked paid nor has payment form
            // "Storno"; SDATUM is not checked here.
            return !IsPayed(k2a) && k2a.ZAHLFORM != "Storno";
        }

        /// <summary>
        /// Prüft, ob die Kosten dem Dozenten als bezahlt markiert sind.
        /// </summary>
        /// <param name="k2a"></param>
        /// <returns>True, wenn die Kosten bezahlt sind.</returns>
        public static bool IsPayed(this KOSTEN2ANMELD k2a)
        {
            // A payout date or an export date each count as paid.
            return k2a.ADATUM.HasValue || k2a.EXPORT_DATUM.HasValue;
        }

        /// <summary>
        /// Prüft, ob die Kosten storniert wurden.
        /// </summary>
        /// <param name="k2a"></param>
        /// <returns>True, wenn die Kosten storniert wurden.</returns>
        public static bool IsCancelled(this KOSTEN2ANMELD k2a)
        {
            return k2a.SDATUM.HasValue || k2a.ZAHLFORM == "Storno";
        }

        /// <summary>
        /// Prüft, ob für die Kosten bereits ein Abrechnung erstellt wurde.
        /// </summary>
        /// <param name="k2a"></param>
        /// <returns>True, wenn bereits eine Abrechnung erstellt wurde.</returns>
        public static bool InvoiceCreated(this KOSTEN2ANMELD k2a)
        {
            // An invoice counts as created when it has an invoice date or a non-blank number.
            return k2a.RDATUM.HasValue || !string.IsNullOrWhiteSpace(k2a.NUMMER);
        }

        /// <summary>
        /// Bildet die Gesamtkosten der Kosten ab.
        /// </summary>
        /// <param name="k2a">Zu betrachtende Kosten</param>
        /// <returns>Gesamtsumme</returns>
        public static decimal ComputeTotal(this KOSTEN2ANMELD k2a)
        {
            // Yields 0 when the row, the price or the basis is missing; e.g. KBAS 3 × PREIS 40 =
            // 120.
            return k2a != null && k2a.PREIS.HasValue && k2a.KBAS.HasValue
                ? k2a.KBAS.Value * k2a.PREIS.Value
                : 0;
        }
    }
}

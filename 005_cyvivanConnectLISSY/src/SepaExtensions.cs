using System;
using System.Collections.Generic;
using System.Linq;
using cyvivan.Connect.LISSY.Settings;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.LISSY
{
    /// <summary>The dates of a SEPA direct debit: pre-notification, hand-over to the bank and execution.</summary>
    public class SepaDates
    {
        public DateTime? Prenotification { get; set; }
        public DateTime? Abgabe { get; set; }
        public DateTime? Ausfuehrung { get; set; }
    }

    public static class SepaExtensions
    {
        /// <summary>
        /// The debit is executed on the due date or, when that is too early to keep the lead times
        /// from today, on the first day that keeps them; then on the next bank day (Monday to
        /// Friday) that is one of the booking days of the month, when these are given. The file goes
        /// to the bank <paramref name="vorlaufBank"/> bank days, the pre-notification
        /// <paramref name="vorlaufPrenot"/> days before the execution.
        /// </summary>
        public static SepaDates CalcSepa(DateTime dueDate, int vorlaufPrenot, int vorlaufBank, DateTime today, List<int> buchungsTage = null)
        {
            var earliest = AddBankDays(today.Date, vorlaufBank);
            if (today.Date.AddDays(vorlaufPrenot) > earliest)
                earliest = today.Date.AddDays(vorlaufPrenot);

            var ausfuehrung = dueDate.Date < earliest ? earliest : dueDate.Date;
            while (!IsBankDay(ausfuehrung) || (buchungsTage != null && buchungsTage.Count > 0 && !buchungsTage.Contains(ausfuehrung.Day)))
                ausfuehrung = ausfuehrung.AddDays(1);

            return new SepaDates
            {
                Ausfuehrung = ausfuehrung,
                Abgabe = AddBankDays(ausfuehrung, -vorlaufBank),
                Prenotification = ausfuehrung.AddDays(-vorlaufPrenot),
            };
        }

        /// <summary>The SEPA dates of a due date under the SEPA settings of the database (CONFID 420-427); none when the lead times are not set.</summary>
        public static SepaDates SEPADaten(this DateTime dueDate, IOrmLiteDbContext db)
        {
            var settings = new SEPASettings();
            settings.Load(db.Connection);
            if (settings.PrenotificationVorlauftage.ConfigEntry?.VALUE == null || settings.Bankabgabe_Vorlauftage.ConfigEntry?.VALUE == null)
                return new SepaDates();
            return CalcSepa(dueDate, settings.PrenotificationVorlauftage.Value, settings.Bankabgabe_Vorlauftage.Value, DateTime.Today, settings.Buchungstage);
        }

        private static bool IsBankDay(DateTime day) => day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday;

        private static DateTime AddBankDays(DateTime day, int count)
        {
            var step = count < 0 ? -1 : 1;
            for (var i = 0; i < Math.Abs(count);)
            {
                day = day.AddDays(step);
                if (IsBankDay(day))
                    i++;
            }
            return day;
        }
    }
}

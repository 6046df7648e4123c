/*
 * Computes a due date from a course's fixed or relative settings. GetDueDateOptions copies KURS
 * fields into ComputeDueDateOptions, and ComputeDueDate prefers the absolute date; otherwise it
 * parses the relative code against course start, course end or registration date.
 */
using System;
using System.Text.RegularExpressions;
using cyvivan.Connect.ServiceModel;


namespace cyvivan.Connect.LISSY
{
    public static class DueDateExtensions
    {

        /// <summary>
        /// Captures one leading character as the base, an optional sign character and a run of
        /// digits. The pattern is unanchored, so any text after the digits is ignored.
        /// </summary>
        private static readonly Regex DUE_DATE_REGEX = new Regex(@"(.{1})([-|+]?)([\d]*)");

        /// <summary>
        /// AnmeldeDatum is not filled here, so base A yields null unless the caller sets it.
        /// </summary>
        public static IComputeDueDateOptions GetDueDateOptions(this KURS kurs)
        {
            return new ComputeDueDateOptions
            {
                FaelligkeitAbsolut = kurs.FAELLIG_E,
                FaelligkeitRelativ = kurs.FAELLIG_E_REL,                
                KursBeginn = kurs.BEGINN_D,
                KursEnde = kurs.ENDE_D,
            };
        }


        public static DateTime? ComputeDueDate(this IComputeDueDateOptions inputdata)
        {
            if (inputdata == null)
                return null;

            if (inputdata.FaelligkeitAbsolut != null)
                return inputdata.FaelligkeitAbsolut.MoveToWeekday();

            if (inputdata.FaelligkeitRelativ.IsNullOrEmpty())
                return null;

            var m = DUE_DATE_REGEX.Match(inputdata.FaelligkeitRelativ);

            if (!m.Success)
                return null;

            var base_ = m.Groups[1].Value;
            // Only "-" counts backward; "+", "|" or no sign all count forward. For example, B-5
            // gives course start minus five days and E10 gives course end plus ten.
            var sign = m.Groups[2].Value == "-" ? -1 : +1;
            var integer = m.Groups[3].Value.ToInt();

            if (base_ == "B" && inputdata.KursBeginn != null)
                return inputdata.KursBeginn.Value.AddDays(sign * integer);
            if (base_ == "E" && inputdata.KursEnde != null)
                return inputdata.KursEnde.Value.AddDays(sign * integer);
            if (base_ == "A" && inputdata.AnmeldeDatum != null)
                return inputdata.AnmeldeDatum.Value.AddDays(sign * integer);

            // An unknown base letter or a missing reference date yields null.
            return null;
        }
    }


    public class ComputeDueDateOptions : IComputeDueDateOptions
    {

        public string FaelligkeitRelativ { get; set; }

        public DateTime? FaelligkeitAbsolut { get; set; }

        public DateTime? KursBeginn { get; set; }

        public DateTime? KursEnde { get; set; }

        public DateTime? AnmeldeDatum { get; set; }

        public DiscountType ErmTyp { get; set; }
    }
}

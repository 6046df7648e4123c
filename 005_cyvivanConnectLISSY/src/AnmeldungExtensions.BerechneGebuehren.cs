using System.Collections.Generic;
using System.Linq;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public static partial class AnmeldungExtensions
    {
        /// <summary>
        /// The fee lines of a new registration, not yet saved: one per fee line of the course
        /// (ERTRAG2KURS, matched with the attendant's fee of the same fee template where the web
        /// computed one), or, for a course without fee lines, one per fee of the attendant; then
        /// the extra fees. The discount's own fee line (its FeeTemplateId) is not charged but used
        /// as template of the discount lines; an absolute discount applies once, to the first
        /// line. A sub module booked with its main module shares the fees: each is divided by the
        /// number of sub modules.
        /// </summary>
        private static List<ERTRAG2ANMELD> BerechneGebuehren(IOrmLiteDbContext db, ANMELDUNG anm, KURS kurs, Attendant attendant, DiscountDetails discountDetails,
            bool isMainModule, int? mainModuleId, int? subModuleCount, OrderDetailType type, List<CourseFee> extraFees)
        {
            var courseFees = new FeesManager().GetCourseFees(db, kurs.Id);
            var attendeeFees = attendant?.Fees?.Details ?? new List<CourseFee>();
            var discountTemplate = discountDetails?.FeeTemplateId > 0 ? courseFees.FirstOrDefault(x => x.ERTRAG_ID == discountDetails.FeeTemplateId) : null;
            int? divisor = !isMainModule && mainModuleId > 0 && subModuleCount > 0 ? subModuleCount : null;

            var result = new List<ERTRAG2ANMELD>();
            var discount = discountDetails;
            void Add(CourseFee fee, Ertrag2KursDetails e2k, int? div)
            {
                result.AddRange(db.CreateAttendeeFee(anm, kurs, fee, discount, e2k, discountTemplate, false, div));
                if (discount?.Type == DiscountType.absolute)
                    discount = null;
            }

            if (courseFees.Count > 0)
            {
                foreach (var e2k in courseFees.Where(x => x != discountTemplate))
                    Add(attendeeFees.FirstOrDefault(f => f.FeeTemplateId == e2k.ERTRAG_ID.ToString()), e2k, divisor);
            }
            else
            {
                foreach (var fee in attendeeFees)
                    Add(fee, null, divisor);
            }

            foreach (var fee in extraFees ?? new List<CourseFee>())
                Add(fee, null, null);

            return result;
        }
    }
}

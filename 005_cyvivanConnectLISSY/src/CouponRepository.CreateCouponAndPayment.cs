using System;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public partial class CouponRepository
    {
        /// <summary>
        /// A voucher of a fixed amount, bought by the registration belegId: its credit is held on a
        /// registration of the person in the voucher course, booked there as a purchase books it
        /// (its first booking is the issued amount); the note names the recipient.
        /// </summary>
        public Coupon CreateCoupon(IOrmLiteDbContext dbContext, decimal amount, string recipient, string note, int belegId, GlobalId personId)
        {
            var couponCourse = dbContext.GetOrCreateCouponCourse();
            var guthaben = CreateCouponRegistration(dbContext, couponCourse, amount, new InternalAttendant { PersonId = personId });
            dbContext.Connection.Save(new BUCH2ANMELD { Id = dbContext.GetNextId(1), ANMELD_ID = guthaben.Id, TEIL_ID = guthaben.TEILN_ID, KONTO_ID = 0, ROWID = Guid.NewGuid(),
                DATUM = DateTime.Today, ZAHLFORM = "Gutschein", INFO = note, BETRAG = amount, BPERSON = "WS" });
            var couponEntity = new Entities.GUTSCHEIN
            {
                ID = dbContext.GetNextId(1),
                KAUF_ANMELD_ID = belegId,
                GUTHABEN_ANMELD_ID = guthaben.Id,
                NOTIZ = StringHelper.JoinIfNotNullOrEmpty(": ", recipient, note),
                NR = dbContext.GenerateNumber("Gutscheinnummer"),
                CODE = CreateCouponCode(),
                GUELTIG_VON = DateTime.Today,
                GUELTIG_BIS = DateTime.Today.AddMonths(36),
                TotalCredit = amount,
                RemainingCredit = amount,
            };
            dbContext.Connection.Save(couponEntity);
            return ToCoupon(couponEntity);
        }

        /// <summary>
        /// LISSY's vouchers are paid through their purchase registrations, whose payment form the
        /// booking repository changes (ChangePayment); a voucher itself keeps no payment form.
        /// </summary>
        public void ChangePaymentMethod(IOrmLiteDbContext dbContext, InternalOrder order)
        {
        }
    }
}

/*
 * Issues and redeems prepaid coupons stored through OrmLite. Creating a coupon opens a credit
 * registration on the shared coupon course, books the purchase against the buyer's registration,
 * charges that credit account and saves a GUTSCHEIN row linking the purchase registration
 * (KAUF_ANMELD_ID) to the credit registration (GUTHABEN_ANMELD_ID). Reading a coupon by number
 * recomputes its total and remaining credit from those two registrations. Redeeming walks each
 * order registration's credit-payable fee lines and pays them from the coupons' credit
 * registrations in turn, splitting a line a coupon cannot fully cover. All database work goes
 * through the IOrmLiteDbContext passed to each method.
 */
using ServiceStack;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using cyvivan.Connect.LISSY.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using cyvivan.Connect.ServiceModel.Extensions;

namespace cyvivan.Connect.LISSY
{
    public partial class CouponRepository : ICouponRepository
    {
        public IConfigurationManager ConfigurationManager { get; set; }

        /// <summary>
        /// Pairs a course with its ERTRAG2KURS row; E2K is null when the course has none, and
        /// loading throws if there are several, because of SingleOrDefault.
        /// </summary>
        private class PickCouponType
        {
            public KURS Course { get; set; }
            public ERTRAG2KURS E2K { get; set; }

            public string Name { get { return Course.TITEL1; } }
            public int KURS_ID { get { return Course.Id; } }
            /// <summary>
            /// FELD17 and FELD18 pass through as nullable counts, so a missing field stays null
            /// rather than becoming zero.
            /// </summary>
            public int? ValidForYears { get { return Course.FELD17 == null ? null : (int?)Course.FELD17.GetValueOrDefault(); } }
            public int? ValidForDays { get { return Course.FELD18 == null ? null : (int?)Course.FELD18.GetValueOrDefault(); } }

            /// <summary>
            /// Loads the same pair as CreatePickCouponType, by course id, with two queries.
            /// </summary>
            public static PickCouponType Load(IOrmLiteDbContext dbContext, int kursId)
            {
                var course = dbContext.Connection.SingleById<KURS>(kursId);
                return new PickCouponType
                {
                    Course = course,
                    E2K = dbContext.Connection.Select<ERTRAG2KURS>(e2k => e2k.KURS_ID == kursId).SingleOrDefault()
                };
            }
        }

        /// <summary>
        /// Pairs a credit source with an amount taken from it.
        /// </summary>
        class VmCreditSource
        {
            public VmCreditSource(Buch2AnmeldExtensions.ICreditSource cs, decimal amount)
            {
                Cs = cs;
                Amount = amount;
            }

            public Buch2AnmeldExtensions.ICreditSource Cs { get; }
            public decimal Amount { get;  }
        }

        public Coupon GetCoupon(IOrmLiteDbContext dbContext, string couponNumber)
        {
            // The coupon number is the lookup key; an unknown number returns null.
            var gutschein = dbContext.Connection.Single<GUTSCHEIN>(g => g.NR == couponNumber);
            if (gutschein != null)
            {
                // Total credit comes from FELD15 of the course the coupon was bought on, reached
                // through the purchase registration; a null FELD15 reads as 0.
                var boughtCouponCourseId = dbContext.Connection.Single<ANMELDUNG>(anm => anm.Id == gutschein.KAUF_ANMELD_ID).KURS_ID;
                gutschein.TotalCredit = dbContext.Connection.Single<KURS>(k => k.Id == boughtCouponCourseId).FELD15 ?? 0;

                // With no total on the course, the total falls back to BETRAG of the earliest
                // booking, by DATUM then Id, on the coupon's credit registration; First throws if
                // that registration has no bookings.
                if(gutschein.TotalCredit == 0) // Coupons bought before this version
                {
                    gutschein.TotalCredit =  dbContext.Connection.Select<BUCH2ANMELD>(dbContext.Connection.From<BUCH2ANMELD>()
                        .Join <BUCH2ANMELD, ANMELDUNG> ((b2a, anm) => b2a.ANMELD_ID == anm.Id)
                        .Join<ANMELDUNG, GUTSCHEIN>((anm, g) => anm.Id == g.GUTHABEN_ANMELD_ID)
                        .Where<GUTSCHEIN>(g => g.ID == gutschein.ID)
                        .OrderBy(b2a => new { b2a.DATUM, b2a.Id })).First().BETRAG.Value;
                }
                
                // Remaining credit is not read from the coupon row but summed afresh from the
                // credit registration on every call.
                gutschein.RemainingCredit = dbContext.GetCouponsTotal<ANMELDUNG>(anm => anm.Id == gutschein.GUTHABEN_ANMELD_ID);

                return ToCoupon(gutschein);
            }
            return null;
        }

        /// <summary>
        /// Being an iterator, nothing runs, not even the null checks, until the caller enumerates
        /// the result, and each full enumeration creates and saves the coupons again. One coupon is
        /// made per registration of the attendant.
        /// </summary>
        public IEnumerable<Coupon> CreateCoupon(IOrmLiteDbContext dbContext, InternalOrder order, InternalOrderDetail orderDetail, InternalAttendant attendant)
        {
            dbContext.ThrowIfNull();
            order.ThrowIfNull();
            orderDetail.ThrowIfNull();
            attendant.ThrowIfNull();

            // Only fixed-value coupons are supported; variable ones throw before anything is
            // written.
            if (orderDetail.Type == OrderDetailType.CouponVariable)
            {
                throw new NotImplementedException("Variable Coupon Value not yet supported.");
            }

            var couponCourse = dbContext.GetOrCreateCouponCourse();                 // Where to add Coupons to account

            foreach (var reg in attendant.InternalRegistrations)
            {
                // The detail's CouponValue wins; otherwise the attendant's total fee sets the
                // value, so a fee of 120 with no CouponValue gives a coupon of 120.
                var amount = orderDetail.CouponValue ?? attendant.Fees.TotalFee.Value;
                var guthaben = CreateCouponRegistration(dbContext, couponCourse, amount, attendant);

                // The id is reserved before booking so the booking text can name the coupon, and
                // the same id becomes GUTSCHEIN.ID below.
                var nextId = dbContext.GetNextId(1);

                ChargeCreditsAccount(dbContext, order, orderDetail, reg, amount, guthaben.Id, $"Austellung Gutschein {nextId}");

                // Create Gutschein
                var couponEntity = new Entities.GUTSCHEIN
                {
                    ID = nextId,
                    KAUF_ANMELD_ID = reg.InternalId.ToInt(),
                    GUTHABEN_ANMELD_ID = guthaben.Id,
                    NOTIZ = "",
                    NR = dbContext.GenerateNumber("Gutscheinnummer"),
                    CODE = CreateCouponCode(),
                    GUELTIG_VON = DateTime.Today,
                    GUELTIG_BIS = DateTime.Today.AddMonths(36),
                    TotalCredit = amount,
                    RemainingCredit = amount,
                };

                // The row is saved before it is yielded, valid from today for 36 months and
                // carrying a fresh random verification code.
                dbContext.Connection.Save(couponEntity);

                yield return ToCoupon(couponEntity);
            }
        }

        public void PayWithCoupons(IOrmLiteDbContext dbContext, InternalOrder order)
        {
            // Nothing is paid unless the order has both redeemed coupons and order details.
            if (order.RedeemedCoupons.NotNullOrEmpty() &&
                order.OrderDetails.NotNullOrEmpty())
            {
                foreach (var boId in order.GetInternalRegistrationInfos())
                {
                    var orderDetail = boId.OrderDetail;
                    var attendant = boId.Attendant;

                    var registrationId = boId.InternalRegistrationId.ToInt();
                    var course = dbContext.Connection.SingleById<KURS>(orderDetail.Course.Id.ToInt());

                    // Only fee lines accepted by PayableWithCredits are paid, in the order
                    // returned.
                    var e2aDetailsPayWithCredit = dbContext.GetErtrag2AnmeldDetails(registrationId, false)?.Where(e2aDetail => e2aDetail.Ertrag2Anmeld.PayableWithCredits(false)).ToList();

                    // j is shared by all coupons of one registration, so the next coupon resumes
                    // at the first line the previous one did not reach; it restarts at zero per
                    // registration.
                    var j = 0;
                    foreach (var coupon in order.RedeemedCoupons)
                    {
                        
                        // The loop stops once the coupon's remaining credit reaches zero or the
                        // lines run out; j is incremented after the body, so the next coupon
                        // starts after the last paid line.
                        for (; coupon.RemainingCredit > 0 && j < e2aDetailsPayWithCredit.Count; j++)
                        {
                            var e2aDetail = e2aDetailsPayWithCredit[j];
                            // When a line costs more than the coupon still holds, SplitFeeChecked
                            // gets the remaining credit and the split-off charge is inserted right
                            // after the current line, so it is visited next, by this coupon or the
                            // following one. With 50 left and an 80 line, the split uses 50 and a
                            // new entry lands at j+1.
                            if (e2aDetail.Ertrag2Anmeld.Summe() > coupon.RemainingCredit)
                            {
                                var charge = Ertrag2AnmeldExtensions.SplitFeeChecked(dbContext, e2aDetail.Ertrag2Anmeld, coupon.RemainingCredit, "Restbetrag");
                                var e2aRestDetail = new Ertrag2AnmeldExtensions.Ertrag2AnmeldDetails(charge, e2aDetail.Ertrag);
                                e2aDetailsPayWithCredit.Insert(j + 1, e2aRestDetail);
                            }

                            // Pay
                            var anmeld = dbContext.Connection.SingleById<ANMELDUNG>(registrationId);
                            // Payment is drawn from the coupon's credit registration, not from the
                            // coupon row, and the registration is read again for each line.
                            dbContext.PayWithCredits(anmeld, course.PERIODE + ", " + course.KNR + " " + course.TITEL1, new Buch2AnmeldExtensions.CouponCreditSource(dbContext.Connection.SingleById<Entities.GUTSCHEIN>(coupon.Id.ToInt()).GUTHABEN_ANMELD_ID), e2aDetail);

                            // Mark Protocol
                            order.AddProtocol(ServiceInterface.Localization.Coupon.CouponRedeemedHeader, string.Format(ServiceInterface.Localization.Coupon.CouponRedeemedBody, coupon.Number, orderDetail.Course, coupon.RemainingCredit), "booking.coupon.redeemed", ProtocolRecipient.User);

                            // Update Coupon values
                            coupon.RemainingCredit -= e2aDetail.Ertrag2Anmeld.Summe();
                            // The protocol above reports the credit before this deduction; these
                            // in-memory totals are not saved here.
                            coupon.AppliedCredit += e2aDetail.Ertrag2Anmeld.Summe();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a 16-character code by rejection sampling: each byte is redrawn from the
        /// cryptographic generator until it is an ASCII capital A–Z or a digit 1–9, so zero never
        /// appears and ASCII decoding maps each byte to one character. About 35 of 256 values pass,
        /// roughly seven draws per character.
        /// </summary>
        private string CreateCouponCode()
        {
            var rng = RandomNumberGenerator.Create();
            var length = 16;
            var random = new byte[length];
            for (var i = 0; i < length; i++)
            {
                do
                {
                    rng.GetBytes(random, i, 1);
                } while ((random[i] < 'A' || random[i] > 'Z') && (random[i] < '1' || random[i] > '9'));
            }

            var asci = Encoding.ASCII;
            return asci.GetString(random);
        }

        private Coupon ToCoupon(GUTSCHEIN gutschein)
        {
            var coupon = new Coupon
            {
                Id = gutschein.ID.ToString(),
                ExpirationDate = gutschein.GUELTIG_BIS,
                TotalCredit = gutschein.TotalCredit,
                RemainingCredit = gutschein.RemainingCredit,
                Note = gutschein.NOTIZ,
                Number = gutschein.NR,
                VerificationCode = gutschein.CODE
            };

            // Coupons created above end at midnight, so against the current time they count as
            // expired from the first moment of their end date.
            if (coupon.ExpirationDate != null && coupon.ExpirationDate.Value < DateTime.Now)
            {
                coupon.IsExpired = true;
            }

            return coupon;
        }

        /// <summary>
        /// Opens the credit registration on the coupon course for the attendant's participant, with
        /// IST at the amount and REST at its negative. Single throws unless exactly one address
        /// matches the person; the transaction covers only this save.
        /// </summary>
        private ANMELDUNG CreateCouponRegistration(IOrmLiteDbContext dbContext, KURS couponCourse, decimal amount, InternalAttendant attandant)
        {
            ANMELDUNG anmeld;
            using (var t = dbContext.BeginTransaction())
            {
                anmeld = new ANMELDUNG
                {
                    Id = dbContext.GetNextId(1),
                    KURS_ID = couponCourse.Id,
                    TEILN_ID = dbContext.Connection.Select<ADRESSEN>(adr => adr.Id == attandant.PersonId.ToInt()).Single().TEILN_ID.Value,
                    IST = amount,   // Actually not true at this time
                    REST = -amount,
                };
                dbContext.Connection.Save(anmeld);

                t.Commit();
            }
            return anmeld;
        }

        private PickCouponType CreatePickCouponType(IOrmLiteDbContext dbContext, KURS course)
        {
            return new PickCouponType
            {
                Course = course,
                E2K = dbContext.Connection.Select<ERTRAG2KURS>(e2a => e2a.KURS_ID == course.Id).SingleOrDefault(),
            };
        }

        private PickCouponType CreatePickCouponType(IOrmLiteDbContext dbContext, int courseId)
        {
            // First throws if the course id does not exist.
            var course = dbContext.Connection.Select<KURS>(k => k.Id == courseId).First();
            return CreatePickCouponType(dbContext, course);
        }

        /// <summary>
        /// Searches the system courses of type Gutschein for the given id and returns null when the
        /// course is not one of them; it loads the ERTRAG2KURS row of every coupon course before
        /// filtering.
        /// </summary>
        private PickCouponType TryGetActiveCouponType(IOrmLiteDbContext dbContext, int courseId)
        {
            var coupons = dbContext.Connection.Select<KURS>(k => k.IS_SYSTEM == true && k.KURSTYP == "Gutschein").OrderBy(k => k.TITEL1);

            var couponTypes = new List<PickCouponType>();
            try
            {
                foreach (var c in coupons)
                {
                    couponTypes.Add(CreatePickCouponType(dbContext, c));
                }
            }
            catch(Exception)
            {
                couponTypes.Clear();
                throw;
            }

            return couponTypes.Where(ct => ct.KURS_ID == courseId).FirstOrDefault();
        }

        /// <summary>
        /// Books the purchase as a negative fee line and a matching negative booking on the buyer's
        /// registration, tied by a shared CONTEXT_ID, then charges the credit registration. An
        /// amount of 120 gives PREIS -120 and BETRAG -120.
        /// </summary>
        private void ChargeCreditsAccount(IOrmLiteDbContext dbContext, InternalOrder order, InternalOrderDetail orderDetail, InternalRegistration reg, decimal amount, Int64 guthabenAnmId, string info)
        {
            // The ERTRAG row with this ROWID must exist: SingleOrDefault returns null otherwise
            // and reading its Id throws.
            var paylId = Constants.Ertrag.GegenbuchungRowId;
            var countryNr = 1;
            var context = Guid.NewGuid();

            var ert = new ERTRAG2ANMELD
            {
                ANMELD_ID = reg.InternalId.ToInt(),
                Id = dbContext.GetNextId(1),
                ROWID = Guid.NewGuid(),
                CONTEXT_ID = context,
                ERTRAG_ID = dbContext.Connection.Select<ERTRAG>(e => e.ROWID == paylId).SingleOrDefault().Id,  // Is ALWAYS Gegenbuchung.
                KONTO_ID = order.BankAccount != null ? order.BankAccount.Id.ToInt() : 0,
                RECHNUNG_ID = (int)order.BillingRecipientPerson.Id,
                AUTO = "N",
                DATUM = DateTime.Today,
                ADATUM = DateTime.Today,
                EBAS = countryNr,
                STATUS = "Zugeordnet",
                ZAHLFORM = "Gutschein", 
                INFO = info,
                PREIS = -amount,
            };

            var boId = new BUCH2ANMELD
            {
                Id = dbContext.GetNextId(1),
                ANMELD_ID = reg.InternalId.ToInt(),
                TEIL_ID = reg.AttendantId.ToInt(),
                ZAHLFORM = "Gutschein", 
                INFO = info,
                CONTEXT_ID = context,
                FIRMA_ID = 0,
                KONTO_ID = 0,
                ROWID = Guid.NewGuid(),
                DATUM = DateTime.Today,
                BETRAG = -amount,
                BPERSON = "WS"
            };

            // Both rows are stored before the credit account is charged, and the booking is handed
            // to that charge.
            dbContext.Connection.Save(ert);
            dbContext.Connection.Save(boId);

            var targetAccount = dbContext.Connection.Select<ANMELDUNG>(anm => anm.Id == guthabenAnmId.ToInt()).SingleOrDefault();
            // Either branch yields the ordered course itself, so the label always names it; the
            // fallback throws if the course id is unknown.
            var kursDetail = TryGetActiveCouponType(dbContext, orderDetail.Course.Id.ToInt()) ?? CreatePickCouponType(dbContext, orderDetail.Course.Id.ToInt());

            dbContext.ChargeCreditsAccount(targetAccount, $"{kursDetail.Course.KNR} - {kursDetail.Course.TITEL1}", boId);
        }
    }
}

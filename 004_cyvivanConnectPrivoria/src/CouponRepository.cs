/*
 * Creates Privoria vouchers and spends redeemed vouchers on the open amounts of registrations.
 * CreateGutschein is the single path to a new voucher: it takes the next number, draws a random
 * code, sets the validity, inserts the row and logs a "K" booking. PayWithCoupons writes a payment
 * entry per amount taken and logs an "E" booking through the same AddProtocol. Vouchers are tied
 * to registrations by beleg_id, the registration id as text, which ChangePaymentMethod uses to
 * find them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    /// <summary>
    /// Vouchers of Privoria (GUTSCHEINE, bookings on them in GUTSCHEINEPROTOKOLL). Number, code and validity follow
    /// the voucher settings of HLGRUNDSYS (GlobalInfos.GrundSys): numbers count up from Gutschein_NummerStart with
    /// Gutschein_NummerLaenge digits, codes have Gutschein_CodeLaenge characters of the allowed kinds, vouchers are
    /// valid Gutschein_Gueltig months (to the end of that year with Gutschein_Jahresende).
    /// </summary>
    public class CouponRepository : ICouponRepository, IPrivoriaRepository
    {
        /// <summary>
        /// Supplies the voucher settings, account and cost center. It must be set before vouchers
        /// are created or redeemed.
        /// </summary>
        public GlobalInfos GlobalInfos { get; set; }
        /// <summary>
        /// Used only for the editor user id written on every voucher booking.
        /// </summary>
        public IConfigurationManager ConfigurationManager { get; set; }

        /// <summary>
        /// The voucher of the number, null when there is none (or it is deleted).
        /// </summary>
        public Coupon GetCoupon(IOrmLiteDbContext dbContext, string couponNumber)
        {
            // The deleted filter runs in memory. If several rows share the number, the first one
            // that is not deleted is returned.
            var gutschein = dbContext.Connection.Select<GUTSCHEINE>(g => g.nummer == couponNumber).FirstOrDefault(g => g.geloescht != Constants.WAHR);
            return gutschein == null ? null : ToCoupon(gutschein);
        }

        /// <summary>
        /// One voucher per registration of the attendant, worth the detail's coupon value or the attendant's fee,
        /// paid by the order's payment method.
        /// </summary>
        public IEnumerable<Coupon> CreateCoupon(IOrmLiteDbContext dbContext, InternalOrder order, InternalOrderDetail orderDetail, InternalAttendant attendant)
        {
            var zahlart = this.GetZahlart(order);
            // The method is an iterator: vouchers are created only as the caller enumerates the
            // result, and enumerating twice creates them twice. An attendant without registrations
            // yields none.
            foreach (var registration in attendant.InternalRegistrations.Safe().ToList())
            {
                // Every registration gets the same amount. The detail's coupon value wins over the
                // attendant's fee, and 0 is used when neither is set.
                var amount = orderDetail.CouponValue ?? attendant.Fees?.TotalFee ?? 0m;
                var gutschein = CreateGutschein(dbContext, amount, orderDetail.CouponRecipient, "Kauf über cyvivan.Connect", (int)registration.InternalId, attendant.PersonId.ToInt(), zahlart);
                yield return ToCoupon(gutschein);
            }
        }

        public Coupon CreateCoupon(IOrmLiteDbContext dbContext, decimal amount, string recipient, string note, int belegId, GlobalId personId)
        {
            // Vouchers created this way carry an empty payment method.
            return ToCoupon(CreateGutschein(dbContext, amount, recipient, note, belegId, personId.ToInt(), ""));
        }

        /// <summary>
        /// Pays the open amounts of the order's registrations from the redeemed vouchers, in order: a payment entry
        /// (ZAHLUNG, SOLL_IST "I") on the registration and a booking on the voucher per amount taken.
        /// </summary>
        public void PayWithCoupons(IOrmLiteDbContext dbContext, InternalOrder order)
        {
            if (order.RedeemedCoupons.IsNullOrEmpty())
                return;

            // Registrations that cannot be loaded are skipped. Each one is paid from the coupons
            // in the order they were redeemed.
            foreach (var info in order.GetInternalRegistrationInfos())
            {
                var belegung = dbContext.Connection.SingleById<BELEGUNG>(info.InternalRegistrationId.ToInt());
                if (belegung == null)
                    continue;

                foreach (var coupon in order.RedeemedCoupons.Where(c => c.RemainingCredit > 0))
                {
                    // The open amount is re-read each turn because it is lowered below. Once it
                    // reaches 0, the next registration follows.
                    var open = belegung.BET_OFFEN.GetValueOrDefault();
                    if (open <= 0)
                        break;

                    var gutschein = dbContext.Connection.SingleById<GUTSCHEINE>(coupon.Id.ToInt());
                    // The amount is limited by the open amount, the coupon's credit in the order
                    // and the voucher's stored balance. For example, open 80 with a 50 voucher
                    // takes 50, and a following 100 voucher takes 30.
                    var amount = Math.Min(open, Math.Min(coupon.RemainingCredit, gutschein.betrag_offen));
                    // An exhausted voucher is passed over without a booking.
                    if (amount <= 0)
                        continue;

                    var payment = new ZAHLUNG(true)
                    {
                        ID = dbContext.GetNextId<ZAHLUNG>(),
                        KNR = belegung.KNR,
                        TNR = belegung.TNR,
                        TYP = "T",
                        BELEGID = belegung.Id,
                        SOLL_IST = "I",
                        ART = "1",
                        GEB_ART = (int)PaymentOption.Regular,
                        TEXT = $"Gutschein {gutschein.nummer}".Truncate(60),
                        BELEG = "Gutschein",
                        BETRAG = amount,
                        KONTO = GlobalInfos.GrundSys.Gutschein_Kto,
                        KOSTENST = GlobalInfos.GrundSys.Gutschein_Kostenstelle,
                        FAELLIGKEIT = Constants.MINDATE,
                        DP = "F",
                        zahlart = "G",
                    };
                    dbContext.Connection.Insert(payment);

                    belegung.BET_OFFEN = open - amount;
                    // Only BET_OFFEN is written, leaving the rest of the registration untouched.
                    dbContext.Connection.UpdateOnly(belegung, b => new { b.BET_OFFEN }, b => b.Id == belegung.Id);

                    gutschein.betrag_offen -= amount;
                    // The web balance is kept equal to the open balance.
                    gutschein.web_offen = gutschein.betrag_offen;
                    dbContext.Connection.Update(gutschein);
                    // A redemption is logged with a negative amount, against the positive amount
                    // logged at creation.
                    AddProtocol(dbContext, gutschein, -amount, belegung.Id, "E", $"Einlösung für Kurs {belegung.KNR}");

                    // The in-memory coupon is reduced too, so later registrations see its
                    // remaining credit.
                    coupon.RemainingCredit -= amount;
                    coupon.AppliedCredit += amount;
                    order.AddProtocol(Localization.Coupon.CouponRedeemedHeader, string.Format(Localization.Coupon.CouponRedeemedBody, coupon.Number, info.OrderDetail.Course, coupon.RemainingCredit),
                        "booking.coupon.redeemed", ProtocolRecipient.User);
                }
            }
        }

        /// <summary>
        /// The vouchers bought with the order's registrations take the order's new payment method.
        /// </summary>
        public void ChangePaymentMethod(IOrmLiteDbContext dbContext, InternalOrder order)
        {
            var zahlart = this.GetZahlart(order);
            var registrationIds = order.GetInternalRegistrationInfos().Select(x => x.InternalRegistrationId).ToList();
            // Vouchers are matched by beleg_id, the registration id as text, as CreateGutschein
            // stores it.
            foreach (var gutschein in dbContext.Connection.Select<GUTSCHEINE>(g => registrationIds.Contains(g.beleg_id)))
            {
                gutschein.zahlart = zahlart;
                dbContext.Connection.Update(gutschein);
            }
        }

        private GUTSCHEINE CreateGutschein(IOrmLiteDbContext dbContext, decimal amount, string recipient, string note, int belegId, int personNumber, string zahlart)
        {
            var settings = GlobalInfos.GrundSys;
            // For example, 12 months from 15 March runs to 15 March of the next year, or to 31
            // December of that year when Gutschein_Jahresende is set.
            var validTo = DateTime.Today.AddMonths(settings.Gutschein_Gueltig);
            if (settings.Gutschein_Jahresende.SafeToUpper().IsIn(Constants.WAHR, Constants.JA, Constants.TRUE))
                validTo = new DateTime(validTo.Year, 12, 31);

            var gutschein = new GUTSCHEINE
            {
                nummer = NextNumber(dbContext, settings),
                code = NewCode(settings),
                betrag = amount,
                betrag_offen = amount,
                web_offen = amount,
                gueltig_von = DateTime.Today,
                gueltig_bis = validTo,
                gekauft_von = personNumber,
                gekauft_am = DateTime.Now,
                name_empfaenger = recipient,
                zahlart = zahlart,
                beleg_id = belegId.ToString(),
                geloescht = Constants.FALSE,
            };
            // The generated id is needed by the protocol entry written next.
            gutschein.id = (int)dbContext.Connection.Insert(gutschein, selectIdentity: true);
            AddProtocol(dbContext, gutschein, amount, belegId, "K", note);
            return gutschein;
        }

        private void AddProtocol(IOrmLiteDbContext dbContext, GUTSCHEINE gutschein, decimal amount, int belegId, string typ, string note)
        {
            dbContext.Connection.Insert(new GUTSCHEINEPROTOKOLL
            {
                gutscheinid = gutschein.id,
                datum = DateTime.Now,
                bearbeiter = ConfigurationManager.Settings.TargetSystemOptions.UserId,
                bemerkung = note.Truncate(255),
                betrag = amount,
                belegid = belegId,
                typ = typ,
                woher = "cyvivan.Connect",
            });
        }

        private static string NextNumber(IOrmLiteDbContext dbContext, GlobalInfos.HlGrundSysContainer settings)
        {
            // Every voucher is read to find the highest number. An empty table gives 0.
            var last = dbContext.Connection.Select<GUTSCHEINE>().Select(g => g.nummer.ToLong()).DefaultIfEmpty(0).Max();
            // For example, last 41 with start 1000 and length 6 gives "001000", and last 1041
            // gives "001042". Longer numbers are not cut.
            return Math.Max(last + 1, settings.Gutschein_NummerStart).ToString().PadLeft(settings.Gutschein_NummerLaenge, '0');
        }

        private static string NewCode(GlobalInfos.HlGrundSysContainer settings)
        {
            // The letter sets leave out I, O, l and o, and the digits leave out 0. Digits are also
            // used when no letter kind is chosen, so the set is never empty.
            var chars = (settings.Gutschein_CodeGrossbuchstaben ? "ABCDEFGHJKLMNPQRSTUVWXYZ" : "")
                        + (settings.Gutschein_CodeKleinbuchstaben ? "abcdefghijkmnpqrstuvwxyz" : "")
                        + (settings.Gutschein_CodeZiffern || !(settings.Gutschein_CodeGrossbuchstaben || settings.Gutschein_CodeKleinbuchstaben) ? "123456789" : "");
            // A length of 0 or less still yields a one-character code.
            var bytes = new byte[Math.Max(1, settings.Gutschein_CodeLaenge)];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            // Each random byte picks a character by its remainder against the set's size.
            return new string(bytes.Select(b => chars[b % chars.Length]).ToArray());
        }

        private static Coupon ToCoupon(GUTSCHEINE gutschein)
        {
            return new Coupon
            {
                Id = gutschein.id.ToString(),
                OwnerId = gutschein.gekauft_von.ToString(),
                Number = gutschein.nummer,
                VerificationCode = gutschein.code,
                TotalCredit = gutschein.betrag,
                RemainingCredit = gutschein.betrag_offen,
                ExpirationDate = gutschein.gueltig_bis,
                IsExpired = gutschein.gueltig_bis != null && gutschein.gueltig_bis.Value < DateTime.Now,
                Recipient = gutschein.name_empfaenger,
            };
        }
    }
}

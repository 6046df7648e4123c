/*
 * Looks up, extends and creates SEPA mandate records for a bank account. These are recurring
 * MANDATE rows with an expiry date, and MANDATE_OFFEN rows that carry a generated reference for a
 * pending mandate.
 */
#region Using Directives

using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

#endregion

namespace cyvivan.Connect.LISSY
{
    public static partial class MandateExtensions
    {
        public static MANDATE GetRecurringSepaMandate(this IOrmLiteDbContext dbContext, int kontoId)
        {
            // Loads every recurring mandate of the account and picks the one with the latest
            // Ablaufdatum; the ordering happens in memory. Returns null if there is none.
            return dbContext.Select<MANDATE>(x => x.Bankkonten_ID == kontoId && x.Typ == "wiederkehrend").OrderByDescending(x => x.Ablaufdatum).FirstOrDefault();
        }

        public static MANDATE CreateMandate(this IOrmLiteDbContext db, Bankkonten konto, int anmeldId = 0, bool system = true)
        {
            // An anmeldId of 0 or less passes a null list instead of a one-element list.
            return db.CreateMandate(konto, anmeldId > 0 ? new List<int> { anmeldId } : null, system);
        }

        public static MANDATE ExtendSepaMandate(this IOrmLiteDbContext db, int kontoId, DateTime? expiryDate = default)
        {
            // Returns null when kontoId is not positive or the account has no recurring mandate.
            if (kontoId > 0)
            {
                var mandat = db.GetRecurringSepaMandate(kontoId);
                if (mandat != null)
                {
                    mandat.LetzteBuchung = DateTime.Now;
                    // Without expiryDate, the new expiry is computed from today by
                    // ComputeSepaMandateExpiry.
                    mandat.Ablaufdatum = expiryDate ?? DateTime.Today.ComputeSepaMandateExpiry();

                    db.Update(mandat);

                    // The log entry records the mandate id and its issue date; its Bankkonten_ID
                    // is 0.
                    BankkontenLOG logEntry = new BankkontenLOG()
                    {
                        Id = db.GetNextId(),
                        Bankkonten_ID = 0,
                        Art = LogArt.Mandatverlängerung.ToString(),
                        Datum = DateTime.Now,
                        Mandat_ID = mandat.Id,
                        Mandat_Datum = mandat.Ausstellungsdatum,
                        Mandat_Buchung = 0
                    };
                    db.Insert(logEntry);
                    return mandat;
                }
            }
            return null;
        }
        public static MANDATE_OFFEN GetPendingMandate(this IOrmLiteDbContext db, int kontoId, int anmeldId = 0)
        {
            // Only 0 is rejected; negative ids pass this check.
            if (kontoId == 0)
            {
                throw new InvalidOperationException("KontoID must be greater than 0.");
            }

            MANDATE_OFFEN mandatOffen = db.Single<MANDATE_OFFEN>(x => x.BANKKONTEN_ID == kontoId && x.anmeld_id == anmeldId);

            // An existing pending mandate is reused only if it was printed within the last six
            // months, has a reference, and that reference is not already on a MANDATE row. A null
            // Druckdatum counts as DateTime.MinValue, so it is always too old. Otherwise a new row
            // with a fresh reference is inserted, and the old row is left in place.
            if (mandatOffen == null || (mandatOffen.Druckdatum ?? DateTime.MinValue) < DateTime.Today.AddMonths(-6) || string.IsNullOrWhiteSpace(mandatOffen.Referenz) || db.Exists<MANDATE>(m => m.Referenz == mandatOffen.Referenz))
            {
                mandatOffen = new MANDATE_OFFEN
                {
                    Id = db.GetNextId(),
                    Referenz = db.GenerateNumber("Mandatreferenz"),
                    anmeld_id = anmeldId,
                    Druckdatum = DateTime.Now,
                    BANKKONTEN_ID = kontoId
                };

                db.Insert(mandatOffen);
            }
            return mandatOffen;
        }
    }
}

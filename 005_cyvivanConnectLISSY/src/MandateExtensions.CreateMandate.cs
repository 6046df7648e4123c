using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.LISSY
{
    public static partial class MandateExtensions
    {
        /// <summary>
        /// A new SEPA mandate of the account, valid from today: recurring without registrations,
        /// else a one-off mandate of the (first) registration. Its reference is the next number of
        /// the range "Mandatreferenz"; the account log records it.
        /// </summary>
        public static MANDATE CreateMandate(this IOrmLiteDbContext db, Bankkonten konto, List<int> anmeldIds, bool system = true)
        {
            var anmeldId = anmeldIds?.FirstOrDefault() ?? 0;
            var mandate = new MANDATE
            {
                Id = db.GetNextId(),
                Bankkonten_ID = konto.Id,
                Typ = anmeldId > 0 ? "einmalig" : "wiederkehrend",
                Anmeld_ID = anmeldId,
                Referenz = db.GenerateNumber(Constants.NR.MANDATREFERENZ),
                Ausstellungsdatum = DateTime.Today,
                Eingangsdatum = DateTime.Now,
                Ablaufdatum = DateTime.Today.ComputeSepaMandateExpiry(),
                SYSTEMMANDAT = system.ToJN(),
            };
            db.Insert(mandate);
            db.Insert(new BankkontenLOG
            {
                Id = db.GetNextId(),
                Bankkonten_ID = konto.Id,
                Art = LogArt.Mandatanlage.ToString(),
                Datum = DateTime.Now,
                Mandat_ID = mandate.Id,
                Mandat_Datum = mandate.Ausstellungsdatum,
                Mandat_Buchung = 0
            });
            return mandate;
        }
    }
}

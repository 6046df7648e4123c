/*
 * Creates and looks up company records, where an ADRESSEN row points to its FIRMA_DATA row through
 * FIRMA_ID. Both public creators go through CreateFirmaData, which builds an unsaved skeleton,
 * assigns a company number, links the address, runs the optional configure callback and inserts
 * the company. CreateFirma also inserts the new address in the same transaction. GetOrCreateFirma
 * sets FIRMA_ID on the passed address in memory only and does not save that address.
 */
#region Using Directives
using ServiceStack.OrmLite;
using System;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using System.Collections.Generic;
using ServiceStack;
using System.Data;
#endregion

namespace cyvivan.Connect.LISSY
{
    public static class FirmaExtensions
    {
        /// <summary>
        /// Assigns a fresh id, type "F" and default flag values. The row is inserted only when save
        /// is true; CreateFirmaData passes false so that the insert can happen after the number and
        /// the configure callback are applied.
        /// </summary>
        private static FIRMA_DATA CreateFirmaSceleton(this IOrmLiteDbContext db, bool save = true)
        {
            var firmaData = new FIRMA_DATA
            {
                Id = db.GetNextId(),
                TYP = "F",
                ROWID = Guid.NewGuid(),
                FELD19 = "N",
                FELD20 = "N",
                AKTIV = "J",
                ASPERRE = "N",
                SPERRE = "N"
            };
            if (save)
            {
                db.Insert(firmaData);
            }
            return firmaData;
        }

        public static FIRMA_DATA GetOrCreateFirma(this IOrmLiteDbContext db, ADRESSEN adresse)
        {
            FIRMA_DATA firma = null;
            // A null or non-positive FIRMA_ID counts as having no company.
            if (adresse.FIRMA_ID.HasValue && adresse.FIRMA_ID > 0)
            {
                firma = db.SingleById<FIRMA_DATA>(adresse.FIRMA_ID);
            }

            // If FIRMA_ID was positive but no row matched, CreateFirmaData still sees FIRMA_ID > 0
            // and throws. For example, FIRMA_ID 5 with no company 5 leads to
            // InvalidOperationException.
            if (firma == null)
            {
                using var tc = db.BeginTransaction(DbTransactionScope.Extended);
                firma = db.CreateFirmaData(adresse);

                //commit the transaction
                tc.Commit();
            }
            return firma;
        }

        public static (ADRESSEN, FIRMA_DATA) CreateFirma(this IOrmLiteDbContext db, Action<ADRESSEN, FIRMA_DATA> configure = null)
        {
            using (var transactionContext = db.BeginTransaction())
            {
                var adr = db.CreateAdresseSkeleton();

                var firma = db.CreateFirmaData(adr, configure);

                db.Insert(adr);

                transactionContext.Commit();

                return (adr, firma);
            }
        }

        private static FIRMA_DATA CreateFirmaData(this IOrmLiteDbContext db, ADRESSEN adr, Action<ADRESSEN, FIRMA_DATA> configure = null)
        {
            // Refuses to relink an address that already has a company.
            if (adr.FIRMA_ID > 0)
                throw new InvalidOperationException("FIRMA_ID already set. Cannot create new company record.");

            var firma = db.CreateFirmaSceleton(false);
            // The skeleton never sets FNR, so this branch always runs and draws the next
            // "FIRMA_FNR" number.
            if (string.IsNullOrEmpty(firma.FNR))
            {
                firma.FNR = db.GenerateNumber("FIRMA_FNR");
            }

            adr.FIRMA_ID = firma.Id;
            adr.GESCHLECHT = "F";
            // An address without its own number takes the company number.
            if (string.IsNullOrEmpty(adr.NUMMER))
            {
                adr.NUMMER = firma.FNR;
            }
            // The callback runs before db.Insert, so its changes to firma are saved here; changes
            // to adr are saved only if the caller inserts the address.
            configure?.Invoke(adr, firma);

            db.Insert(firma);
            //needed for EnableFiltersForTeilnehmerNachname
            db.SetNotizPlain(firma.Id, string.Empty);
            return firma;
        }

        public static List<int> GetEmployeeIds(this IOrmLiteDbContext db, int companyAdrId)
        {
            // Returns the distinct address ids of participants whose TEILNEHMER_DATA.FIRMA_ID
            // equals the company of the given address. The list is empty when that address has no
            // company. companyAdrId is an int written directly into the SQL text.
            return db.Select<int>(@$"select distinct ta.ADRESSEN_ID
from
adressen fa
inner join TEILNEHMER_DATA t on fa.FIRMA_ID = t.FIRMA_ID
inner join ADRESSEN ta on t.TEILN_ID = ta.TEILN_ID and ta.TEILN_ID>0
where fa.FIRMA_ID > 0 and fa.ADRESSEN_ID = {companyAdrId}");
        }
    }
}

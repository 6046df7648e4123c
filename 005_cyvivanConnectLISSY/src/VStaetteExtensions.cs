/*
 * Finds and creates venue records. A person counts as a venue when Gender is V, and a venue is a
 * FIRMA_DATA of TYP V with rooms in VERRAUM and an address in ADRESSEN. Lookups go from a room id
 * to its address. The skeleton creators draw Ids with GetNextId, and GetAdresseWithVStaette reuses
 * or creates the address linked to a firm.
 */
using ServiceStack.OrmLite;
using System;
using System.Linq.Expressions;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public static class VstaetteExtensions
    {
        public static bool IsVStaette(this Person person)
        {
            // The check on V is case-insensitive; a null person or Gender gives false.
            return (person?.Gender)?.ToUpper() == "V";
        }

        public static ADRESSEN GetVStaetteByVenueId(this IOrmLiteDbContext db, int venueId)
        {
            // Non-positive ids return null without running a query.
            if (venueId <= 0) return null;
            // Matches the address whose SCHULEN_ID or FIRMA_ID equals the FIRMA_ID of room
            // venueId.
            SqlExpression<ADRESSEN> exp = db.Connection.From<ADRESSEN>().Join<VERRAUM>((vst, r) => r.Id == venueId
                                                                                       && (vst.SCHULEN_ID == r.FIRMA_ID || vst.FIRMA_ID == r.FIRMA_ID));
            return db.Connection.Single(exp);
        }
        
        public static VERRAUM GetVerraumByVenueId(this IOrmLiteDbContext db, int venueId)
        {
            return db.Connection.SingleById<VERRAUM>(venueId);
        }

        public static FIRMA_DATA CreateVStaetteSceleton(this IOrmLiteDbContext db, bool save = true)
        {
            var vstaette = new FIRMA_DATA
            {
                Id = db.GetNextId(),
                FNR = db.GenerateNumber("FIRMA_FNR"),
                TYP = "V",
                ROWID = Guid.NewGuid(),
                FELD19 = "N",
                FELD20 = "N",
                AKTIV = "J",
                ASPERRE = "N",
                SPERRE = "N"
            };
            // Without save, the caller must insert the record; its Id and FNR are already drawn.
            if(save)
                db.Connection.Insert(vstaette);
            return vstaette;
        }

        public static VERRAUM CreateVerraumSceleton(this IOrmLiteDbContext db, int vstaetteId)
        {
            // The room is never inserted here; the caller saves it.
            return new VERRAUM
            {
                Id = db.GetNextId(),
                FIRMA_ID = vstaetteId,
                AKTIV = "J",
                FELD19 = "N",
                FELD20 = "N",
                ROWID = Guid.NewGuid()
            };
        }

        public static ADRESSEN GetAdresseWithVStaette(this IOrmLiteDbContext db, FIRMA_DATA firma, bool save = true)
        {
            if(firma == null) throw new ArgumentNullException(nameof(firma));
            if(firma.Id <= 0) throw new ArgumentException("Id must be greater than 0.");
            // The lookup uses SCHULEN_ID only, which is the link CreateAdresse sets for TYP V
            // firms; other firms are linked through FIRMA_ID.
            var adresse = db.Connection.Single<ADRESSEN>(x => x.SCHULEN_ID == firma.Id);
            if (adresse == null) adresse = db.CreateAdresse(firma, save);

            return adresse;
        }


        private static ADRESSEN CreateAdresse(this IOrmLiteDbContext dbContext, FIRMA_DATA firma, bool save = true)
        {
            var adresse = AdressenExtensions.CreateAdresseSkeleton(dbContext, 1, false);
            adresse.BEMERKUNG = "Der Datensatz wurde automatisch aus einem Firmendatensatz erstellt.";
            adresse.GESCHLECHT = "F";
            if (firma.TYP == "V") adresse.SCHULEN_ID = firma.Id;
            else
            {
                adresse.FIRMA_ID = firma.Id;
            }

            // An empty NUMMER falls back to the firm's FNR, and an empty ANREDE is derived from
            // GESCHLECHT F.
            if (adresse.NUMMER.IsNullOrEmptyAfterTrim()) adresse.NUMMER = firma.FNR;

            if (string.IsNullOrEmpty(adresse.ANREDE)) adresse.ANREDE = TeilnehmerExtensions.Anrede(adresse.GESCHLECHT);

            if(save)
                dbContext.Connection.Insert(adresse);

            return adresse;
        }
    }
}

/*
 * Extension helpers for ADRESSEN rows. They build a new row with fixed defaults and an Id from the
 * context's id sequence, find an existing row by a case-insensitive match on name and address,
 * classify a row as company or by global-id type, link two rows through ADR2ADR, and update the
 * birth date. The methods share no state and can be called in any order.
 */
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ServiceStack.OrmLite;

namespace cyvivan.Connect.LISSY
{
    public static class AdressenExtensions
    {
        /// <summary>
        /// Only the Id comes from GetNextId, using next_id_batch_size. The four foreign ids start
        /// at 0 and ROWID is a new Guid. The row is inserted only when saveToDb is true; otherwise
        /// the caller must insert it.
        /// </summary>
        public static ADRESSEN CreateAdresseSkeleton(this IOrmLiteDbContext db, int next_id_batch_size = 1, bool saveToDb = false)
        {
            var targetAdr = new ADRESSEN
            {
                Id = db.GetNextId(next_id_batch_size),
                TEILN_ID = 0,
                DOZENT_ID = 0,
                FIRMA_ID = 0,
                SCHULEN_ID = 0,
                ROWID = Guid.NewGuid(),
                FELD19 = "N",
                FELD20 = "N",
                AKTIV = "J",
                ASPERRE = "N",
                ModifiedDate = DateTime.Now
            };

            if (saveToDb)
            {
                db.Connection.Insert(targetAdr);
            }

            return targetAdr;
        }

        public static ADRESSEN FindSimilarAdress(this IDbConnection db, string vorname, string name, string strasse, string plz, string ort)
        {
            // Both sides of each comparison are wrapped in isnull(…,'') and lower(), so a null
            // argument matches a NULL or empty column and case differences are ignored. "top 1"
            // returns a single row when several match.
            return db.Single<ADRESSEN>(@"select top 1 * from ADRESSEN where lower(isnull(ADRESSEN.NAME,''))=lower(isnull(@name,'')) and lower(isnull(ADRESSEN.VORNAME,''))=lower(isnull(@vorname,'')) and lower(isnull(ADRESSEN.STRASSE,''))=lower(isnull(@strasse,'')) and lower(isnull(ADRESSEN.PLZ,''))=lower(isnull(@plz,'')) and lower(isnull(ADRESSEN.ORT,''))=lower(isnull(@ort,''))",
                new { name = name, vorname = vorname, strasse = strasse, plz = plz, ort = ort });
        }

        public static bool IsCompany(this ADRESSEN adr)
        {
            if (adr == null)
            {
                return false;
            }
            // A null FIRMA_ID counts as 0. Either condition alone marks a company.
            return adr.GESCHLECHT == @"F" || ((adr.FIRMA_ID ?? 0) > 0);
        }

        /// <summary>
        /// The row is inserted at once. a1 and a2 must be non-null because their Ids are read.
        /// </summary>
        public static ADR2ADR LinkAdresse(this IOrmLiteDbContext db, ADRESSEN a1, ADRESSEN a2, int typ)
        {
            var aa = new ADR2ADR
            {
                ADR1_ID = a1.Id,
                ADR2_ID = a2.Id,
                ADR2ADR_TYP_ID = typ
            };
            db.Connection.Insert(aa);

            return aa;
        }

        /// <summary>
        /// Returns true only when GEBDAT was changed. A stored real date is kept when
        /// ContainsOnlySameYear holds for it and the new value. When newValue has no real value and
        /// canDelete is true, GEBDAT is cleared, but the method still returns false.
        /// </summary>
        public static bool SetBirthday(this ADRESSEN ad, DateTime? newValue, bool? canDelete = null)
        {
            if (newValue.HasRealValue())
            {
                if (!(ad.GEBDAT.HasRealValue() && ad.GEBDAT.Value.ContainsOnlySameYear(newValue.Value)))
                {
                    ad.GEBDAT = newValue.RoundToLocalDate();
                    return true;
                }
            }
            else if (canDelete == true)
            {
                ad.GEBDAT = null;
            }

            return false;
        }

        public static string GetGlobalIdType(this ADRESSEN adr)
        {
            if (adr == null)
            {
                return GlobalId.PersonType;
            }

            // FIRMA_ID is checked before DOZENT_ID, so a row with both ids positive yields
            // OrganizationType.
            if ((adr.FIRMA_ID ?? 0) > 0)
            {
                return GlobalId.OrganizationType;
            }

            if ((adr.DOZENT_ID ?? 0) > 0)
            {
                return GlobalId.LecturerType;
            }

            return GlobalId.PersonType;
        }
    }
}

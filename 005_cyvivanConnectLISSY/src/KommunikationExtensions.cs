/*
 * Manages the KOMMUNIKATION_DATA row tied to another record through SID. It gets or creates that
 * row, marks channels as usable based on an address, copies settings from another row, and decides
 * a promotional-use value from account options. Only GetOrCreateKommunikation writes to the
 * database; the other methods change objects in memory.
 */
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public static class KommunikationExtensions
    {
        /// <summary>
        /// The entity's Id is used as the SID.
        /// </summary>
        public static KOMMUNIKATION_DATA GetOrCreateKommunikation(this IOrmLiteDbContext db, ServiceStack.Model.IHasId<int> entity)
        {
            return db.GetOrCreateKommunikation(entity.Id);
        }

        public static KOMMUNIKATION_DATA GetOrCreateKommunikation(this IOrmLiteDbContext db, int id)
        {
            // Looks up by SID; if no row exists, one is inserted with a new id and a fresh ROWID
            // and returned.
            var model = db.Single<KOMMUNIKATION_DATA>(x => x.SID == id);
            if (model == null)
            {
                model = new KOMMUNIKATION_DATA
                {
                    Id = db.GetNextId(),
                    SID = id,
                    MODIFICATION_DATE = DateTime.Now,
                    ROWID = Guid.NewGuid()
                };
                db.Insert(model);
            }

            return model;
        }

        /// <summary>
        /// Sets a use flag only for channels that hold a value; empty channels keep their current
        /// flag. Passing "N" switches the filled channels off instead. EMAIL2 is checked on komm
        /// itself, not on adr.
        /// </summary>
        public static void KommunikationFreigeben(this KOMMUNIKATION_DATA komm, ADRESSEN adr, string value = "J")
        {
            if (komm == null)
                return;

            if (!string.IsNullOrEmpty(adr.TELEFON))
            {
                komm.TELEFON1_USE = value;
            }
            if (!string.IsNullOrEmpty(adr.TELEFON2))
            {
                komm.TELEFON2_USE = value;
            }
            if (!string.IsNullOrEmpty(adr.HANDY))
            {
                komm.HANDY_USE = value;
            }
            if (!string.IsNullOrEmpty(adr.FAX))
            {
                komm.FAX1_USE = value;
            }
            if (!string.IsNullOrEmpty(adr.EMAIL))
            {
                komm.EMAIL1_USE = value;
            }
            if (!string.IsNullOrEmpty(komm.EMAIL2))
            {
                komm.EMAIL2_USE = value;
            }
        }

        /// <summary>
        /// Copies the additional phone, fax and email fields, INTERNET and every *_USE flag; all
        /// other fields of komm keep their values. A null komm returns early, but a null other
        /// throws NullReferenceException.
        /// </summary>
        public static void PopulateWithKomm(this KOMMUNIKATION_DATA komm, KOMMUNIKATION_DATA other)
        {
            if (komm == null)
                return;

            komm.TELEFON3 = other.TELEFON3;
            komm.TELEFON4 = other.TELEFON4;
            komm.TELEFON5 = other.TELEFON5;
            komm.TELEFON6 = other.TELEFON6;
            komm.FAX2 = other.FAX2;
            komm.FAX3 = other.FAX3;
            komm.FAX4 = other.FAX4;
            komm.EMAIL2 = other.EMAIL2;
            komm.EMAIL3 = other.EMAIL3;
            komm.INTERNET = other.INTERNET;
            komm.TELEFON1_USE = other.TELEFON1_USE;
            komm.TELEFON2_USE = other.TELEFON2_USE;
            komm.TELEFON3_USE = other.TELEFON3_USE;
            komm.TELEFON4_USE = other.TELEFON4_USE;
            komm.TELEFON5_USE = other.TELEFON5_USE;
            komm.TELEFON6_USE = other.TELEFON6_USE;
            komm.FAX1_USE = other.FAX1_USE;
            komm.FAX2_USE = other.FAX2_USE;
            komm.FAX3_USE = other.FAX3_USE;
            komm.FAX4_USE = other.FAX4_USE;
            komm.EMAIL1_USE = other.EMAIL1_USE;
            komm.EMAIL2_USE = other.EMAIL2_USE;
            komm.EMAIL3_USE = other.EMAIL3_USE;
            komm.HANDY_USE = other.HANDY_USE;
            komm.INTERNET_USE = other.INTERNET_USE;
        }

        /// <summary>
        /// Returns true when the caller should write newPromotionalUse. Individual gives "J" only
        /// if webPromotionalUse is true and value is blank; for example, web true with value "X"
        /// gives "N". AdoptAdoptFromFormDataOnly ignores webPromotionalUse: blank gives "J" and
        /// anything else gives "N". Disable always gives "N", and Ignore returns false with null.
        /// Any other strategy throws NotSupportedException.
        /// </summary>
        public static bool ShouldUpdatePromotionalUse(this UserAccountOptions userOptions, string value, bool? webPromotionalUse, out string newPromotionalUse)
        {
            switch (userOptions.PromotionalUseStrategy)
            {
                case PromotionalUseStrategy.Ignore:
                    newPromotionalUse = null;
                    return false;
                case PromotionalUseStrategy.Individual:
                    if (webPromotionalUse.GetValueOrDefault() && string.IsNullOrWhiteSpace(value))
                    {
                        newPromotionalUse = "J";
                        return true;
                    }

                    newPromotionalUse = "N";
                    return true;

                case PromotionalUseStrategy.AdoptAdoptFromFormDataOnly:
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        newPromotionalUse = "J";
                        return true;
                    }
                    else
                    {
                        newPromotionalUse = "N";
                        return true;
                    }
                case PromotionalUseStrategy.Disable:
                    newPromotionalUse = "N";
                    return true;
                default:
                    throw new System.NotSupportedException($"PromotionalUse '{userOptions.PromotionalUseStrategy}' is not supported.");
            }
        }
    }
}

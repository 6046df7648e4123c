/*
 * Stores lecturer images into a FOTO record that holds up to six image slots, each with its own
 * group of columns. SaveImage checks the owner and content type and reads an optional
 * "fotoId|slot" ImageId. It then finds the FOTO by id, or by the numeric local id with TYP "D", or
 * creates a new one. The change action picks one of three populate helpers, which all write
 * through mapToFoto into the chosen slot's columns. The record is then saved and the container's
 * ids are rewritten from the stored id and slot.
 */
using ServiceStack;
using ServiceStack.OrmLite;
using System;
using System.Linq;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    public class ImageRepository : ImageRepositoryBase
    {
        /// <summary>
        /// Read by every populate helper for the editing user id, so it must be assigned before
        /// SaveImage handles an insert, update or delete.
        /// </summary>
        public IConfigurationManager ConfigurationManager { get; set; }

        /// <summary>
        /// Returns the same container it was given, changed: ImageId becomes "fotoId|slot",
        /// GlobalId is derived from that, and DbChangeAction moves to its past form.
        /// </summary>
        public override ImageContainer SaveImage(IOrmLiteDbContext dbContext, ImageContainer data)
        {
            if(data.OwnerType != OwnerType.Lecturer)
            {
                throw new NotSupportedException("Save method currently does not support images other than lecturer.");
            }

            // A missing content type passes. Only a non-empty value that does not start with
            // "image" is rejected, so "application/pdf" throws and "image/png" passes.
            if (!data.ContentType.IsNullOrEmpty() && !data.ContentType.StartsWith("image"))
            {
                throw new NotSupportedException("Save method currently does not support files other than jpgs.");
            }

            FOTO foto = null;
            // The slot defaults to 1 when ImageId is absent or has no separator.
            int number = 1;
            // For example, "42|3" gives fotoId "42" and slot 3, while "42|7" throws below. An
            // empty id part such as "|2" keeps slot 2 but skips the lookup by id.
            if (!data.ImageId.IsNullOrEmpty() && data.ImageId.Contains('|')) // Image number is given via ID of image container.
            {
                var fotoId = data.ImageId.Split('|')[0];
                number = StringHelper.ToInt(data.ImageId.Split('|')[1]);

                if(number > 6 || number < 1)
                    throw new NotSupportedException("Bild position muss zwischen 1 und 6 liegen.");

                if (!string.IsNullOrEmpty(fotoId))
                    foto = dbContext.Connection.SingleById<FOTO>(fotoId);
            }

            // Falls back to a lookup by the numeric local id when no id was given or the id
            // matched no record.
            if(foto == null && !data.SID.IsEmpty())
            {
                int nr = StringHelper.ToInt(data.SID.LocalId);
                foto = dbContext.Connection.Single<FOTO>(x => x.NR == nr && x.TYP == "D");
            }

            // A new record is built when neither lookup matched, carrying the same TYP and NR that
            // the fallback lookup searches for.
            if(foto == null)
            {
                foto = new FOTO
                {
                    TYP = "D", 
                    NR = StringHelper.ToInt(data.SID.LocalId)
                };
            }

            // Actions other than these three leave the record's columns untouched, and the record
            // and ids below are still processed.
            switch(data.DbChangeAction)
            {
                case DbChangeAction.insert:
                    populateOnInsert(foto, number, data);
                    data.DbChangeAction = DbChangeAction.inserted;
                    break;

                case DbChangeAction.update:
                    populateOnUpdate(foto, number, data);
                    data.DbChangeAction = DbChangeAction.updated;
                    break;

                case DbChangeAction.delete:
                    populateOnDelete(foto, number, data);
                    data.DbChangeAction = DbChangeAction.deleted;
                    break;
            }

            // ImageId is built only after this save, from foto.ID and the slot, so the slot
            // travels back to the caller for later updates or deletes.
            dbContext.Connection.Save<FOTO>(foto);
            data.ImageId = "{0}|{1}".Fmt(foto.ID, number);
            // GlobalId depends on both this repository's State and the composite ImageId just
            // built.
            data.GlobalId = GlobalIdExtensions.GlobalizeImageId(this.State, data.ImageId);
            return data;
        }

        /// <summary>
        /// An insert writes the supplied bytes and stamps the slot's creation date and user
        /// columns, because isNew is true.
        /// </summary>
        private void populateOnInsert(FOTO foto, int number, ImageContainer data)
        {
            var imgData = data.ImageData;
            mapToFoto(number, foto, imgData, "S", data.Title, data.Description, "W", data.Copyright, true, DateTime.Now, this.ConfigurationManager.Settings.TargetSystemOptions.UserId);
        }

        /// <summary>
        /// An update writes the same fields as an insert but stamps the edit date and user columns,
        /// leaving the creation stamps as they were.
        /// </summary>
        private void populateOnUpdate(FOTO foto, int number, ImageContainer data)
        {
            var imgData = data.ImageData;
            mapToFoto(number, foto, imgData, "S", data.Title, data.Description, "W", data.Copyright, false, DateTime.Now, this.ConfigurationManager.Settings.TargetSystemOptions.UserId);
        }

        private void populateOnDelete(FOTO foto, int number, ImageContainer data)
        {
            mapToFoto(number, foto, null, "D", data.Title, data.Description, "", data.Copyright, false, DateTime.Now, this.ConfigurationManager.Settings.TargetSystemOptions.UserId);
        }

        /// <summary>
        /// Each slot n owns its own column group, and only the chosen slot's columns are written,
        /// so the other five keep their values. isNew picks between the creation stamps
        /// (ERFASSTAMn/ERFASSTVONn) and the edit stamps (BEARBDATUMn/BEARBEITERn).
        /// </summary>
        private void mapToFoto(int number, FOTO foto, byte[] data, string brstatus, string untertitel, string beschreibung_bf, 
            string anzeigeweb, string copyright, bool isNew, DateTime bearbdatum, string bearbeiter)
        {

            // A number outside 1 to 6 matches no case and changes nothing; SaveImage rejects such
            // values before this is called.
            switch (number)
            {
                case 1:
                    // Slot 1's bytes go to GRAFIK without a suffix, unlike slots 2 to 6, whose
                    // image columns carry their number.
                    foto.GRAFIK = data;
                    foto.BRSTATUS1 = brstatus;
                    foto.UNTERTITEL1 = untertitel;
                    foto.BESCHREIBUNG_BF1 = beschreibung_bf;
                    foto.ANZEIGEWEB1 = anzeigeweb;
                    foto.COPYRIGHT1 = copyright;

                    if (isNew)
                    {
                        foto.ERFASSTAM1 = bearbdatum;
                        foto.ERFASSTVON1 = bearbeiter;
                    }
                    else
                    {
                        foto.BEARBDATUM1 = bearbdatum;
                        foto.BEARBEITER1 = bearbeiter;
                    }

                    break;

                case 2:

                    foto.GRAFIK2 = data;
                    foto.BRSTATUS2 = brstatus;
                    foto.UNTERTITEL2 = untertitel;
                    foto.BESCHREIBUNG_BF2 = beschreibung_bf;
                    foto.ANZEIGEWEB2 = anzeigeweb;
                    foto.COPYRIGHT2 = copyright;

                    if (isNew)
                    {
                        foto.ERFASSTAM2 = bearbdatum;
                        foto.ERFASSTVON2 = bearbeiter;
                    }
                    else
                    {
                        foto.BEARBDATUM2 = bearbdatum;
                        foto.BEARBEITER2 = bearbeiter;
                    }

                    break;

                case 3:

                    foto.GRAFIK3 = data;
                    foto.BRSTATUS3 = brstatus;
                    foto.UNTERTITEL3 = untertitel;
                    foto.BESCHREIBUNG_BF3 = beschreibung_bf;
                    foto.ANZEIGEWEB3 = anzeigeweb;
                    foto.COPYRIGHT3 = copyright;

                    if (isNew)
                    {
                        foto.ERFASSTAM3 = bearbdatum;
                        foto.ERFASSTVON3 = bearbeiter;
                    }
                    else
                    {
                        foto.BEARBDATUM3 = bearbdatum;
                        foto.BEARBEITER3 = bearbeiter;
                    }

                    break;

                case 4:

                    foto.GRAFIK4 = data;
                    foto.BRSTATUS4 = brstatus;
                    foto.UNTERTITEL4 = untertitel;
                    foto.BESCHREIBUNG_BF4 = beschreibung_bf;
                    foto.ANZEIGEWEB4 = anzeigeweb;
                    foto.COPYRIGHT4 = copyright;

                    if (isNew)
                    {
                        foto.ERFASSTAM4 = bearbdatum;
                        foto.ERFASSTVON4 = bearbeiter;
                    }
                    else
                    {
                        foto.BEARBDATUM4 = bearbdatum;
                        foto.BEARBEITER4 = bearbeiter;
                    }

                    break;

                case 5:

                    foto.GRAFIK5 = data;
                    foto.BRSTATUS5 = brstatus;
                    foto.UNTERTITEL5 = untertitel;
                    foto.BESCHREIBUNG_BF5 = beschreibung_bf;
                    foto.ANZEIGEWEB5 = anzeigeweb;
                    foto.COPYRIGHT5 = copyright;

                    if (isNew)
                    {
                        foto.ERFASSTAM5 = bearbdatum;
                        foto.ERFASSTVON5 = bearbeiter;
                    }
                    else
                    {
                        foto.BEARBDATUM5 = bearbdatum;
                        foto.BEARBEITER5 = bearbeiter;
                    }

                    break;

                // Slot 6 is the highest position SaveImage accepts.
                case 6:

                    foto.GRAFIK6 = data;
                    foto.BRSTATUS6 = brstatus;
                    foto.UNTERTITEL6 = untertitel;
                    foto.BESCHREIBUNG_BF6 = beschreibung_bf;
                    foto.ANZEIGEWEB6 = anzeigeweb;
                    foto.COPYRIGHT6 = copyright;

                    if (isNew)
                    {
                        foto.ERFASSTAM6 = bearbdatum;
                        foto.ERFASSTVON6 = bearbeiter;
                    }
                    else
                    {
                        foto.BEARBDATUM6 = bearbdatum;
                        foto.BEARBEITER6 = bearbeiter;
                    }

                    break;
            }
        }
    }
}

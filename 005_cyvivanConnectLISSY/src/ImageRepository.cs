/*
 * Reads and stores images for the LISSY backend on top of ImageRepositoryBase. Reading streams the
 * base images and fills in missing bytes, either from a file under the OLE directory or by
 * decoding Base64 text. Saving sends lecturer and organization images to OBJECT rows holding
 * Base64 text. Contact images go to files in the OLE directory, with an OLELOG row holding the
 * relative path. getOleDir picks a per-tenant directory when multi-tenancy is on, otherwise the
 * configured LissyOleDirUnc, and throws if the chosen directory does not exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using Localization = cyvivan.Connect.ServiceInterface.Localization;

namespace cyvivan.Connect.LISSY {
    public class ImageRepository : ImageRepositoryBase {
        public IConfigurationManager ConfigManager { get; set; }
        public ITenantMappingRepository TenantMappingRepository { get; set; }

        /// <summary>
        /// Runs lazily: tenant mappings are loaded once when enumeration starts, and each image is
        /// changed in place just before it is yielded.
        /// </summary>
        public override IEnumerable<ImageContainer> GetAllImages(ImageExportContext exportContext) {
            List<TenantMapping> tenantMappings = null;

            // Without multi-tenancy the list stays null, so getOleDir falls back to the configured
            // directory and logs an error for any image that still carries a tenant id.
            if (ConfigManager.Settings.GlobalOptions.EnableMultiTenancy) {
                tenantMappings = TenantMappingRepository.GetAll(exportContext.DbContext).ToList();
            }

            foreach (var img in base.GetAllImages(exportContext)) {
                // Only images with neither raw nor Base64 data but with a path are read from disk.
                // A missing or oversized file is logged, and the image is still yielded without
                // data.
                if (img.ImageData.IsNullOrEmpty() && img.ImageData64.IsNullOrEmpty() && !img.Path.IsNullOrEmpty()) {
                    var filepath = PathHelper.Combine(getOleDir(img.TenantId, tenantMappings), img.Path);

                    if (File.Exists(filepath)) {
                        log.DebugFormat("Loading image {0} from path {1}", img.ImageId, filepath);
                        var fi = new FileInfo(filepath);
                        // The limit is in megabytes. With the setting unset it is 10, so files
                        // over 10 * 1024 * 1024 = 10485760 bytes are skipped.
                        if (fi.Length > ConfigManager.Settings.ExportOptions.MaxOriginalImageSize.GetValueOrDefault(10).WithDefault(10) * 1024 * 1024) {
                            log.WarnFormat("File {0} at {1} is too big: {2}", img.ImageId, filepath, fi.Length);
                        } else {
                            img.ImageData = File.ReadAllBytes(filepath);
                        }
                    } else {
                        log.WarnFormat("File {0} could not be found at {1}", img.ImageId, filepath);
                    }
                } else if (img.ImageData.IsNullOrEmpty() && !img.ImageData64.IsNullOrEmpty() && img.DbChangeAction != DbChangeAction.delete) {
                    img.ImageData = Convert.FromBase64String(img.ImageData64);
                    img.ImageData64 = null;
                }

                yield return img;

            }
        }

        public override ImageContainer SaveImage(IOrmLiteDbContext dbContext, ImageContainer data) {
            // An empty content type is accepted; any other value must start with "image", so
            // "image/png" passes and "application/pdf" throws.
            if (!data.ContentType.IsNullOrEmpty() && !data.ContentType.StartsWith("image")) {

                throw new NotSupportedException("Save method currently does not support files other than jpgs.");
            }

            // The owner type picks the storage: Lecturer and Organization go to OBJECT, Contact
            // goes to a file plus an OLELOG row, and anything else throws. The same data object is
            // returned with its ids and DbChangeAction updated.
            switch (data.OwnerType) {

                case OwnerType.Lecturer:
                case OwnerType.Organization:
                    SaveImageToObject(dbContext, data);
                    break;
                case OwnerType.Contact:
                    SaveImageToOlelog(dbContext, data);
                    break;
                default:
                    throw new NotSupportedException("Save method currently does not support images other than lecturers or organizations.");
            }

            return data;
        }

        /// <summary>
        /// Acts on insert, update and delete and then sets the matching past-tense action; any
        /// other action leaves the data untouched.
        /// </summary>
        private void SaveImageToObject(IOrmLiteDbContext dbContext, ImageContainer data) {
            switch (data.DbChangeAction) {
                case DbChangeAction.insert: {
                    // The SID's local id may be either an ADRESSEN id or the lecturer/organization
                    // id; the helpers resolve both to the entity id stored in OBJECT.SID.
                    var sid = data.SID.LocalId.ToInt();
                    int aId; int eId;
                    switch (data.OwnerType) {
                        case OwnerType.Lecturer:
                            GetLecturerIds(dbContext, data, sid, out aId, out eId);
                            break;
                        case OwnerType.Organization:
                            GetOrganizationIds(dbContext, data, sid, out aId, out eId);
                            break;
                        default:
                            throw new NotSupportedException("Save method currently does not support images other than lecturers or organizations.");
                    }

                    // The image is stored as one PIC object with ORDER 1. Base64 text from the
                    // caller is used as is; otherwise the raw bytes are encoded.
                    var newObject = new OBJECT() {
                        Id = dbContext.GetNextId(1),
                        SID = eId,
                        TYPE = "PIC",
                        ORDER = 1,
                        VALUE = string.IsNullOrEmpty(data.ImageData64) ? Convert.ToBase64String(data.ImageData) : data.ImageData64,
                        ROWID = Guid.NewGuid()
                    };
                    dbContext.Connection.Insert(newObject);

                    data.ImageId = newObject.Id.ToString();
                    data.GlobalId = State.GlobalizeImageId(data.ImageId);
                    data.DbChangeAction = DbChangeAction.inserted;
                }
                    break;
                case DbChangeAction.update: {
                    // The target row is named by ImageId, or by the GlobalId's local id when
                    // ImageId is blank.
                    var iid = data.ImageId.IsNullOrEmptyAfterTrim() ? data.GlobalId.LocalId : data.ImageId;

                    var img = dbContext.Connection.SingleById<OBJECT>(iid.ToInt());
                    img.VALUE = string.IsNullOrEmpty(data.ImageData64) ? Convert.ToBase64String(data.ImageData) : data.ImageData64;
                    // A new ROWID is written on every change to the row.
                    img.ROWID = Guid.NewGuid();
                    dbContext.Connection.Update(img);

                    data.DbChangeAction = DbChangeAction.updated;
                }
                    break;
                case DbChangeAction.delete: {
                    var iid = data.ImageId.IsNullOrEmptyAfterTrim() ? data.GlobalId.LocalId : data.ImageId;

                    dbContext.Connection.DeleteById<OBJECT>(iid.ToInt());
                    data.DbChangeAction = DbChangeAction.deleted;
                }
                    break;
                default:
                    //do nothing else
                    break;
            }
        }

        /// <summary>
        /// Looks up ADRESSEN by primary key first and by DOZENT_ID second, so a sid of either kind
        /// works. If neither matches, UserAccountNotFoundException is thrown with the SID. Both
        /// paths return the row's Id and its DOZENT_ID.
        /// </summary>
        private static void GetLecturerIds(IOrmLiteDbContext dbContext, ImageContainer data, int sid,out int adressenId, out int entityId) {
            //Lecturer part
            var adressen = dbContext.Connection.SingleById<ADRESSEN>(sid);
            if (adressen == null) {
                //try getting the second time with DOZENT_ID

                adressen = dbContext.Connection.Single<ADRESSEN>(x => x.DOZENT_ID == sid);

                if (adressen == null) {
                    throw new UserAccountNotFoundException(Localization.Booking.UserAccountNotFoundBody.Fmt(data.SID));}

                adressenId = adressen.Id;
                entityId = adressen.DOZENT_ID.Value;
                return;
            }

            adressenId = adressen.Id;
            entityId = adressen.DOZENT_ID.Value;
            return;
        }

        /// <summary>
        /// Same two-step lookup as GetLecturerIds, with FIRMA_ID as both the fallback key and the
        /// returned entity id.
        /// </summary>
        private static void GetOrganizationIds(IOrmLiteDbContext dbContext, ImageContainer data, int sid, out int adressenId, out int entityId) {
            //Organization part
            var adressen = dbContext.Connection.SingleById<ADRESSEN>(sid);
            if (adressen == null) {
                //try getting the second time with FIRMA_ID

                adressen = dbContext.Connection.Single<ADRESSEN>(x => x.FIRMA_ID == sid);

                if (adressen == null) {
                    throw new UserAccountNotFoundException(Localization.Booking.UserAccountNotFoundBody.Fmt(data.SID));
                }

                adressenId = adressen.Id;
                entityId = adressen.FIRMA_ID.Value;
                return;
            }

            adressenId = adressen.Id;
            entityId = adressen.FIRMA_ID.Value;
            return;
        }

        /// <summary>
        /// Mappings are loaded here because getOleDir needs them to pick a tenant directory when
        /// multi-tenancy is on.
        /// </summary>
        private void SaveImageToOlelog(IOrmLiteDbContext dbContext, ImageContainer data) {
            List<TenantMapping> tenantMappings = null;

            if (ConfigManager.Settings.GlobalOptions.EnableMultiTenancy) {
                tenantMappings = TenantMappingRepository.GetAll(dbContext).ToList();
            }

            var oleDir = getOleDir(data.TenantId, tenantMappings);

            switch (data.DbChangeAction) {
                case DbChangeAction.insert: {
                    var newId = dbContext.GetNextId(1);
                    var dir = Path.Combine("WEB", data.OwnerType.ToString().ToUpper());
                    // The name is the title passed through PathHelper.ClearFileName, an
                    // underscore, the new id and the extension, .jpg if none. For example, a title
                    // left as Badge, id 42 and no extension give WEB, CONTACT and Badge_42.jpg
                    // combined as a path. The id keeps names apart for equal titles.
                    var f = PathHelper.ClearFileName(data.Title, "") + "_" + newId + data.FileExtension.WithDefault(".jpg");
                    var fn = Path.Combine(dir, f);
                    // Creates the WEB/<OWNERTYPE> folder under the OLE directory if needed, before
                    // the file is written.
                    Directory.CreateDirectory(Path.Combine(oleDir, dir));
                    var imageData = string.IsNullOrEmpty(data.ImageData64) ? data.ImageData : Convert.FromBase64String(data.ImageData64);
                    File.WriteAllBytes(Path.Combine(oleDir, fn), imageData);

                    // NAME keeps the path relative to the OLE directory, so update and delete
                    // rebuild the full path from whatever getOleDir returns then.
                    var newObject = new OLELOG() {
                        Id = newId,
                        SID = data.SID.LocalId.ToInt(),
                        DATUM = DateTime.Now,
                        NAME = fn,
                        ROWID = Guid.NewGuid()
                    };
                    dbContext.Connection.Insert(newObject);

                    data.ImageId = newObject.Id.ToString();
                    data.GlobalId = State.GlobalizeImageId(data.ImageId);
                    data.DbChangeAction = DbChangeAction.inserted;
                }
                    break;
                case DbChangeAction.update: {
                    var iid = data.ImageId.IsNullOrEmptyAfterTrim() ? data.GlobalId.LocalId : data.ImageId;

                    var img = dbContext.Connection.SingleById<OLELOG>(iid.ToInt());
                    img.ThrowIfNull($"OLELEOG entry {iid} could not be found.");
                    var imageData = string.IsNullOrEmpty(data.ImageData64) ? data.ImageData : Convert.FromBase64String(data.ImageData64);

                    // Overwrites the file at the stored NAME in place, so the name and extension
                    // stay as first saved.
                    File.WriteAllBytes(Path.Combine(oleDir, img.NAME), imageData);
                    img.DATUM = DateTime.Now;
                    img.ROWID = Guid.NewGuid();

                    dbContext.Connection.Update(img);
                    data.DbChangeAction = DbChangeAction.updated;
                }
                    break;
                case DbChangeAction.delete: {
                    var iid = data.ImageId.IsNullOrEmptyAfterTrim() ? data.GlobalId.LocalId : data.ImageId;
                    var img = dbContext.Connection.SingleById<OLELOG>(iid.ToInt());
                    img.ThrowIfNull($"OLELEOG entry {iid} could not be found.");

                    // The row is removed before the file. A failed file delete is only logged, so
                    // the delete still counts as done.
                    dbContext.Connection.DeleteById<OLELOG>(iid);
                    var fp = Path.Combine(oleDir, img.NAME);
                    // remove file
                    try {
                        File.Delete(fp);
                    } catch (Exception e) {
                        log.Warn($"Could not delete file!", e);
                    }

                    data.DbChangeAction = DbChangeAction.deleted;
                }
                    break;
                default:
                    //do nothing else
                    break;
            }
        }

        /// <summary>
        /// A blank tenant id, missing mappings, or a mapping without OleDir all fall back to
        /// LissyOleDirUnc. A tenant whose mapped OleDir does not exist throws instead of falling
        /// back.
        /// </summary>
        private string getOleDir(string tenantId = null, List<TenantMapping> tenantMappings = null) {
            if (!string.IsNullOrWhiteSpace(tenantId)) {
                if (tenantMappings == null) {
                    // This is logged rather than thrown, so the call goes on with the default
                    // directory.
                    log.Error($"Property \"tenantMappings\" is not initialized in ImageRepository!");
                } else {
                    if (tenantMappings.TryGetFirstOrDefault(tm => tm.TenantKey == tenantId, out TenantMapping tenantMapping) && tenantMapping != null && !string.IsNullOrWhiteSpace(tenantMapping.OleDir)) {
                        if (!Directory.Exists(tenantMapping.OleDir)) {
                            log.Error($"Tenant OLE directory '{tenantMapping.OleDir}' not found!");
                            throw new cyvivanConnectException("Tenant OLE directory '{0}' not found!", tenantMapping.OleDir);
                        }
                        return tenantMapping.OleDir;
                    }
                }
            }
            var oleDir = ConfigManager.Settings.NotificationOptions.LissyOleDirUnc;
            if (!Directory.Exists(oleDir)) {
                log.ErrorFormat("OLE directory '{0}' not found!", oleDir);
                throw new cyvivanConnectException("OLE directory '{0}' not found!", oleDir);
            }
            return oleDir;
        }
    }
}

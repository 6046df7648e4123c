using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using ServiceStack.Logging;
using ServiceStack.OrmLite;
using Path = System.IO.Path;

namespace cyvivan.Connect.Privoria
{
    public partial class DocumentExchangeRepository : IDocumentExchangeRepository
    {
        private readonly IConfigurationManager _configurationManager;
        private readonly cyvivanConnectState _state;
        private readonly IPathProvider _pathProvider;
        private static readonly ILog s_log = LogManager.GetLogger(typeof(DocumentExchangeRepository));
        /// <summary>
        /// Root folder that every document path is built under and checked against, taken from the
        /// configured documents base path with a literal default.
        /// </summary>
        private readonly string _baseDir;
        private readonly PdfHelper _pdfHelper;

        /// <summary>
        /// Only configurationManager is null-checked. State and pathProvider are stored as given,
        /// and the later GlobalizeId and GetPath calls depend on them. The PDF helper is built once
        /// with the configured QuickPdfVersion, or V11 when that setting resolves to null.
        /// </summary>
        public DocumentExchangeRepository(IConfigurationManager configurationManager, cyvivanConnectState state, IPathProvider pathProvider)
        {
            _configurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
            _state = state;
            _pathProvider = pathProvider;
            _pdfHelper = new PdfHelper(_configurationManager?.Settings.NotificationOptions.QuickPdfVersion ?? QuickPdfVersion.V11);
            _baseDir = _configurationManager.Settings.LecturerAccountOptions.DocumentsBasePath.WithDefault("Web-Portal");
        }

        /// <summary>
        /// Removes only DAT_DOC rows; files on disk are left in place. A null ownerId skips the
        /// ownership check, so every requested row is a candidate. Ids with no matching row are
        /// simply absent from the result. Rows owned by someone else, or whose file lies outside
        /// the owner's folder, are logged and skipped rather than failing the call.
        /// </summary>
        public void DeleteDocuments(IOrmLiteDbContext dbContext, List<GlobalId> documentIds, string ownerId)
        {
            var databaseDocuments = dbContext.Connection.SelectByIds<DAT_DOC>(documentIds.Select(d => d.LocalId.ToInt()));
            var idsToDelete = new List<int>();
            foreach (var docRecord in databaseDocuments)
            {
                if (ownerId == null || ownerId == docRecord.Nr)
                {
                    // Full path of the stored file, rebuilt from the row's folder and file name.
                    var file = new FileInfo(Path.Combine(docRecord.PfadDok, docRecord.DatNamDok));
                    // Course documents (D_K) are filed under the course number with slashes turned
                    // into underscores; all other types use Nr. A D_K row with a null Knr gives a
                    // null segment, and Path.Combine then throws, which ends the whole call before
                    // anything is deleted.
                    var path = docRecord.Typ == "D_K" ? docRecord.Knr?.Replace("/", "_").Replace("\\", "_") : docRecord.Nr;
                    // Example: base "Web-Portal", Typ "D_D", Nr "42" gives "Web-Portal\D_D\42". A
                    // file at "C:\data\Web-Portal\D_D\42\a.pdf" contains that text and is queued
                    // for deletion.
                    var destPath = Path.Combine(_baseDir, docRecord.Typ, path);

                    // Security check, that the target file is within our documents path.
                    if (file.FullName.Contains(destPath))
                    {
                        idsToDelete.Add(docRecord.LfdNr);
                    }
                    else
                    {
                        s_log.Info($"File '{file.FullName}' is not in the specified documents path '{destPath}' and connection will not be deleted.");
                    }
                }
                else
                {
                    s_log.Warn($"Person ({ownerId}) tried to delete file that belongs to another person ({docRecord.Nr}).");
                }
            }

            // Delete items if at least one is valid
            if (idsToDelete.Count > 0)
            {
                // All accepted rows are deleted in one batch only after every row has been
                // checked.
                dbContext.Connection.DeleteByIds<DAT_DOC>(idsToDelete);
            }

        }

        /// <summary>
        /// The ids are converted to int, exactly as DeleteDocuments does. When several rows match,
        /// whichever comes first from the query is returned. That document is built in full mode,
        /// so its file content is included as Base64.
        /// </summary>
        public DocumentFile GetFirstDocument(IOrmLiteDbContext dbContext, List<GlobalId> documentIds)
        {
            var databaseDocuments = dbContext.Connection.SelectByIds<DAT_DOC>(documentIds.Select(d => d.LocalId.ToInt()));
            if (databaseDocuments.IsNullOrEmpty())
            {
                throw new NotFoundException("Dokument wurde nicht gefunden.");
            }

            var dbDoc = databaseDocuments.FirstOrDefault();
            return ToDocumentFile(dbDoc);
        }

        /// <summary>
        /// The owner type and the caller's roles pick one fixed filter: course documents and
        /// lecturer documents for accounting or admin users, attendee documents for QMTQProject
        /// users. Any other combination throws NotImplementedException. The shared filters then
        /// keep rows that are newer than the month window, that live under the base directory and
        /// that are optionally in one group. Results come newest LfdNr first. Rows whose extension
        /// is not allowed, or whose file cannot be converted, are left out instead of failing the
        /// list.
        /// </summary>
        public List<DocumentFile> ListDocuments(IOrmLiteDbContext dbContext, OwnerType ownerType, GlobalId ownerId, GlobalId contextId, List<UserAccountRole> userAccountRoles, int months = 12, string group = null)
        {
            var q = dbContext.Connection.From<DAT_DOC>();
            if (ownerType == OwnerType.Course && userAccountRoles.Any(r => r.IsIn(UserAccountRole.Accounting, UserAccountRole.Admin)))
            {
                q = q.Where(d => d.Typ == "D_K" && d.Knr == ownerId.LocalId);
            }
            else if (ownerType == OwnerType.Lecturer && userAccountRoles.Any(r => r.IsIn(UserAccountRole.Accounting, UserAccountRole.Admin)))
            {
                q = q.Where(d => d.Typ == "D_D" && d.Nr == ownerId.LocalId);
                // A lecturer listing narrows to one course only when the context id is a course
                // id; otherwise all of the lecturer's documents are returned.
                if (contextId.IsCourseId())
                {
                    var localCourseId = contextId.LocalId;
                    q = q.And(d => d.Knr == localCourseId);
                }
            }
            else if (ownerType == OwnerType.Attendee && userAccountRoles.Any(r => r == UserAccountRole.QMTQProject))
            {
                q = q.Where(d => d.Typ == "D_T" && d.Nr == ownerId.LocalId);
            }
            else
            {
                s_log.Warn($"Cannot list documents for ownertype '{ownerType}'.");
                throw new NotImplementedException();
            }

            var dirInfo = new DirectoryInfo(_baseDir);
            // And appends to the same expression object, which is why its return value is not
            // reassigned. With the default months of 12, rows dated more than a year before now
            // are excluded.
            q.And(d => d.Datum >= DateTime.Now.AddMonths(months * -1));
            // FullName resolves a relative _baseDir against the current directory, so this
            // compares against the absolute folder paths stored in PfadDok.
            q.And(d => d.PfadDok != null && d.PfadDok.StartsWith(dirInfo.FullName));
            if (!string.IsNullOrWhiteSpace(group))
            {
                // Matches the group as the last folder, whether or not PfadDok was stored with a
                // trailing backslash. Example: group "Reports" matches both "...\42\Reports" and
                // "...\42\Reports\".
                q.And(d => d.PfadDok.EndsWith(group) || d.PfadDok.EndsWith(group + @"\"));
            }

            q.OrderByDescending(d => d.LfdNr);
            var dbDocs = dbContext.Connection.Select(q);
            var documentFiles = new List<DocumentFile>();
            if (!dbDocs.IsNullOrEmpty())
            {
                dbDocs.RemoveAll(d => !IsAllowedExtension(d.DatNamDok));
                foreach (var dbDoc in dbDocs)
                {
                    try
                    {
                        var df = ToDocumentFile(dbDoc, true);
                        documentFiles.Add(df);
                    }
                    catch (Exception ex)
                    {
                        s_log.Warn("Ignoring error during documentfile listing. ", ex);
                    }
                }
            }

            return documentFiles;
        }

        /// <summary>
        /// Reports a group only when the file sits one folder below the owner's folder. Example:
        /// "...\D_D\42\Reports" with owner "42" has parent "42" and returns "Reports". "...\D_D\42"
        /// has parent "D_D" and returns null. Null or blank input also returns null.
        /// </summary>
        private string GetDocumentGroup(string folderPath, string ownerId)
        {
            if (string.IsNullOrWhiteSpace(folderPath) || string.IsNullOrWhiteSpace(ownerId))
            {
                return null;
            }

            var dirInfo = new DirectoryInfo(folderPath);
            var dirName = dirInfo.Name;
            var parentDirName = Directory.GetParent(folderPath).Name;
            // The owner id is cleaned the same way as in GetDestDocPath, so folder names that were
            // written for the owner compare equal here.
            if (parentDirName == PathHelper.ClearFileName(ownerId, "_-_"))
            {
                return dirName;
            }

            return null;
        }

        /// <summary>
        /// Builds base\type\owner[\group]\ with owner and group cleaned for use as file names. It
        /// creates the folder if it is missing, so even a call that later fails leaves the
        /// directory in place. Example: a lecturer "42" with group "Reports" ends in
        /// "\42\Reports\".
        /// </summary>
        private string GetDestDocPath(OwnerType ownerType, string ownerId, string group = null)
        {
            var docType = MappingHelpers.ToDatDocType(ownerType);
            var path = Path.Combine(docType, PathHelper.ClearFileName(ownerId, "_-_"));
            var destDir = Path.Combine(_baseDir, path);
            if (!string.IsNullOrWhiteSpace(group))
            {
                destDir = Path.Combine(destDir, PathHelper.ClearFileName(group, "_-_"));
            }

            // Add trailing slash for direct comparision and path-building.
            if (!destDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                destDir = destDir + Path.DirectorySeparatorChar;
            }

            if (!Directory.Exists(destDir))
            {
                Directory.CreateDirectory(destDir);
            }

            return destDir;
        }

        public DocumentFile SaveDocument(IOrmLiteDbContext dbContext, UploadDocument request)
        {
            // The cleaned name is written back into the request, so the row lookup and the new
            // record use the same name as the file on disk.
            request.Filename = PathHelper.ClearFileName(request.Filename, "_-_");
            var destDirPath = GetDestDocPath(request.OwnerType, request.OwnerId.LocalId, request.Group);
            var filePath = Path.Combine(destDirPath, request.Filename);
            var file = new FileInfo(filePath);
            // Invalid Base64 throws here. By then the target folder already exists, but no file
            // has been written.
            var fileData = Convert.FromBase64String(request.Filedata);
            // An empty payload writes nothing, so an existing file is kept and only its row is
            // refreshed.
            if (!fileData.IsNullOrEmpty())
            {
                File.WriteAllBytes(filePath, fileData);
            }

            DAT_DOC record = null;

            // FileInfo reads the file system on its first property access, which happens here
            // after the write. Exists is therefore true for both newly written and pre-existing
            // files, and the row lookup runs whenever the file is present.
            if (file.Exists)
            {
                s_log.Info($"Datei wurde überschrieben ({file.FullName})");
                if (request.OwnerType == OwnerType.Course)
                {
                    // PfadDok is compared both without a trailing separator (DirectoryName) and
                    // with one (destDirPath), because rows can hold either form.
                    record = dbContext.Connection.Single<DAT_DOC>(
                        d => d.Typ == "D_K" && d.Knr == request.OwnerId.LocalId && d.DatNamDok == request.Filename &&
                             (d.PfadDok == file.DirectoryName || d.PfadDok == destDirPath));
                }
                else
                {
                    record = dbContext.Connection.Single<DAT_DOC>(
                        d => d.Typ == MappingHelpers.ToDatDocType(request.OwnerType) && d.Nr == request.OwnerId.LocalId &&
                             d.DatNamDok == request.Filename && (d.PfadDok == file.DirectoryName || d.PfadDok == destDirPath));
                }
            }

            // No matching row, or no file, means a new record. Its description joins the group and
            // the file name and is cut to 255 characters.
            if (record == null)
            {
                record = new DAT_DOC()
                {
                    Beschreibung = UserAccountMapping.Truncate(StringHelper.JoinIfNotNullOrEmpty(" - ", new[] { request.Group, request.Filename }), 255),
                    INFO = request.OwnerType.IsIn(OwnerType.Course, OwnerType.Lecturer) ? "Hochgeladen über das qualefen:PORTAL." : "Hochgeladen durch qualefen:Connect.",
                    DatNamDok = file.Name,
                    PfadDok = file.DirectoryName,
                    DokumentTyp = "Sonst",
                    TypTxt = "ext. Dokumente",
                    angebotsid = -1,
                    Datum = DateTime.Today,
                    Typ = MappingHelpers.ToDatDocType(request.OwnerType)
                };

                // OwnerId and ContextId differ by creator. 
                if (request.OwnerType == OwnerType.Course)
                {
                    // Course uploads keep the course in Knr and put "-1" in Nr. Lecturer and
                    // attendee uploads keep the owner in Nr and take Knr from the context only
                    // when that is a course id.
                    record.ansprechid = 0;
                    record.Nr = "-1";
                    record.Knr = request.OwnerId.LocalId;
                }
                else if (request.OwnerType == OwnerType.Lecturer)
                {
                    record.ansprechid = -1;
                    record.Nr = request.OwnerId.LocalId;
                    if (request.ContextId.IsCourseId())
                    {
                        record.Knr = request.ContextId.LocalId;
                    }
                }
                else if (request.OwnerType == OwnerType.Attendee)
                {
                    record.ansprechid = -1;
                    record.Nr = request.OwnerId.LocalId;
                    if (request.ContextId.IsCourseId())
                    {
                        record.Knr = request.ContextId.LocalId;
                    }
                }

            }
            else
            {
                // An existing row only gets its date refreshed; description and ownership stay as
                // they were.
                record.Datum = DateTime.Today;
            }

            // Save inserts the new record or updates the found one by its key. The result is
            // minimal and carries no file data.
            dbContext.Connection.Save(record);
            return ToDocumentFile(record, true);
        }

        public GlobalId SaveLecturerDocument(IOrmLiteDbContext dbContext, InternalReport report, GlobalId courseId, GlobalId lecturerId, string tmpPath, bool tmp = false)
        {
            // The name joins report name, course, lecturer and a timestamp to the second, cleaned
            // with an empty replacement, and keeps the extension of tmpPath.
            var fileName = PathHelper.ClearFileName($"{report.Name}-{courseId.LocalId}-{lecturerId.LocalId}-{DateTime.Now:yyyy_MM_dd_HHmmss}", "") + Path.GetExtension(tmpPath);
            // The path provider places the file in a month-grouped folder under the base
            // directory, D_D, the lecturer and the report group.
            var writePath = _pathProvider.GetPath(fileName, PathStrategy.GroupByMonth, null,
                _baseDir, "D_D", lecturerId.LocalId, report.GetReportGroupKey());
            var writeDir = Path.GetDirectoryName(writePath);
            s_log.Debug($"Archive '{report}' to '{writePath}'");
            // File.Copy does not overwrite, so a second archive with the same name within one
            // second throws before any row is written.
            File.Copy(tmpPath, writePath);
            // With tmp set the row gets Typ "TMP", which the D_D filter in ListDocuments does not
            // match.
            var archRecord = new DAT_DOC()
            {
                Nr = lecturerId.LocalId,
                Typ = tmp ? "TMP" : "D_D",
                Knr = courseId.LocalId,
                Beschreibung = $"{courseId.LocalId} - '{report.Name}'",
                INFO = "cyvivan.Connect Listendruck",
                DatNamDok = fileName,
                PfadDok = writeDir,
                DokumentTyp = "Sonst",
                TypTxt = "ext. Dokumente",
                angebotsid = -1,
                Datum = DateTime.Today,
                ansprechid = -1,
            };

            dbContext.Connection.Save(archRecord);
            s_log.Info($"'{report}' has been archived successfully to ('{writePath}').");
            // The id is read after Save, because OrmLite fills the generated LfdNr when it inserts
            // the record.
            return _state.GlobalizeId(GlobalId.DocumentsType, archRecord.LfdNr.ToString());
        }

        #region Lecturer Approval/Contract

        /// <summary>
        /// Acts only when the owner is a lecturer with a positive number and ActionParams holds a
        /// CourseId. It fills the mail body, the course and, when valid, the HPM address, then
        /// marks the description as confirmed. When the file exists it stamps the PDF. The header
        /// and the trailing body text are set in every case, even when the owner check fails.
        /// </summary>
        private void HandleApproval(IOrmLiteDbContext dbContext, ApproveDocument request, CoursePlanningMailResult result, DAT_DOC record)
        {
            if (!request.OwnerId.IsEmpty())
            {
                if ((request.OwnerId.TypeCode == GlobalId.LecturerType) && !request.ActionParams.IsNullOrEmpty())
                {
                    var lecturerId = StringHelper.ToInt(request.OwnerId.LocalId);
                    if (lecturerId > 0 && request.ActionParams.TryGetValue("CourseId", out var courseObj))
                    {
                        var courseId = GlobalId.Parse(courseObj?.ToString());
                        var lecturerRecord = dbContext.Connection.SingleById<DOZENTEN>(lecturerId);
                        result.Body = "Kursleitung: " + lecturerRecord?.VORNAME + " " + lecturerRecord?.NAME + "\r\nKurs: " + courseId.LocalId;
                        result.CourseId = courseId;
                        
                        var hpmId = dbContext.GetHPM(courseId.LocalId);
                        var hpmMail = string.IsNullOrEmpty(hpmId) ? null : dbContext.GetHPMMail(hpmId);
                        if (hpmMail.IsValidEmail())
                        {
                            result.HpmMailTo = hpmMail;
                        }

                        long affectedRows = 0;
                        record.Beschreibung += " - Bestätigt";

                        // Add signature when document exists
                        var fileInfo = new FileInfo(Path.Combine(record.PfadDok, record.DatNamDok));
                        if (fileInfo.Exists)
                        {
                            var success = false;
                            // Without signature data the PDF gets a text stamp with the lecturer's
                            // name and the current date and time. With signature data the decoded
                            // bytes are stamped as an image.
                            if (string.IsNullOrEmpty(request.SignatureData64))
                            {
                                var lecturer = dbContext.Connection.Single<DOZENTEN>(d => d.NR == lecturerId);
                                var label = $"gez. {lecturer.VORNAME} {lecturer.NAME}\r\n(wurde am {DateTime.Now:dd.MM.yyyy} um {DateTime.Now:HH:mm} elektronisch bestätigt und ist deshalb ohne Unterschrift gültig)";
                                success = _pdfHelper.StampPdf(fileInfo.FullName, null, label);
                            }
                            else
                            {
                                var signature = string.IsNullOrEmpty(request.SignatureData64) ? null : Convert.FromBase64String(request.SignatureData64);
                                success = _pdfHelper.StampPdf(fileInfo.FullName, signature: signature);
                            }

                            if (success)
                            {
                                record.Beschreibung += " - Unterschrieben";
                            }

                            // The lecturer can be notified whenever the file exists, even if the
                            // stamp did not succeed; only the description depends on success.
                            result.CanNotifyLecturer = true;
                            result.FilePath = fileInfo.FullName;
                        }
                        else
                        {
                            s_log.Warn("Approve Document - Dokument konnte nicht gefunden werden.\r\n" + fileInfo.FullName);
                        }

                        s_log.Debug($"ApproveDocumentAction {request.ActionKind} affected {affectedRows} rows.");
                    }
                }
            }

            result.Header = record.Beschreibung;
            result.Body += Environment.NewLine + record.INFO;
            result.Body += "\r\n\r\nDas Dokument kann im Verwaltungsprogramm in den Dokumenten der Kursleitung abgerufen werden.";
        }

        /// <summary>
        /// Follows the same path as HandleApproval but also updates the DOZ_KURS row for this
        /// course and lecturer. Approve sets the return date and user, then stamps the PDF. Rework
        /// only sets the complaint date and user. Any other ActionKind changes neither the row nor
        /// the description.
        /// </summary>
        private void HandleContractAction(IOrmLiteDbContext dbContext, ApproveDocument request, CoursePlanningMailResult result, DAT_DOC record)
        {
            if (!request.OwnerId.IsEmpty())
            {
                if ((request.OwnerId.TypeCode == GlobalId.LecturerType) && !request.ActionParams.IsNullOrEmpty())
                {
                    var lecturerId = StringHelper.ToInt(request.OwnerId.LocalId);
                    if (lecturerId > 0 && request.ActionParams.TryGetValue("CourseId", out var courseObj))
                    {
                        var courseId = GlobalId.Parse(courseObj?.ToString());
                        var lecturerRecord = dbContext.Connection.SingleById<DOZENTEN>(lecturerId);
                        result.Body = "Kursleitung: " + lecturerRecord?.VORNAME + " " + lecturerRecord?.NAME + "\r\nKurs: " + courseId.LocalId;
                        result.CourseId = courseId;

                        var hpmId = dbContext.GetHPM(courseId.LocalId);
                        var hpmMail = string.IsNullOrEmpty(hpmId) ? null : dbContext.GetHPMMail(hpmId);
                        if (hpmMail.IsValidEmail())
                        {
                            result.HpmMailTo = hpmMail;
                        }

                        long affectedRows = 0;
                        if (request.ActionKind == ApproveDocumentAction.Approve)
                        {
                            record.Beschreibung += " - Angenommen";
                            // UpdateOnly writes just the two selected columns, taking the
                            // configured target-system user as the actor. All rows that match the
                            // course and lecturer pair are updated.
                            affectedRows = dbContext.Connection.UpdateOnly<DOZ_KURS>(new DOZ_KURS(false)
                            {
                                ZURUECK = DateTime.Today,
                                zurueckvon = _configurationManager.Settings.TargetSystemOptions.UserId,
                            }, q => new { q.ZURUECK, q.zurueckvon },
                                where: x => x.KURS == courseId.LocalId && x.DOZENT == lecturerId);

                            // Add signature when document exists
                            var fileInfo = new FileInfo(Path.Combine(record.PfadDok, record.DatNamDok));
                            if (fileInfo.Exists)
                            {
                                var success = false;
                                if (string.IsNullOrEmpty(request.SignatureData64))
                                {
                                    var lecturer = dbContext.Connection.Single<DOZENTEN>(d => d.NR == lecturerId);
                                    var label = $"gez. {lecturer.VORNAME} {lecturer.NAME}\r\n(wurde am {DateTime.Now:dd.MM.yyyy} um {DateTime.Now:HH:mm} elektronisch bestätigt und ist deshalb ohne Unterschrift gültig)";
                                    success = _pdfHelper.StampPdf(fileInfo.FullName, null, label);
                                }
                                else
                                {
                                    var signature = string.IsNullOrEmpty(request.SignatureData64) ? null : Convert.FromBase64String(request.SignatureData64);
                                    success = _pdfHelper.StampPdf(fileInfo.FullName, signature: signature);
                                }

                                if (success)
                                {
                                    record.Beschreibung += " - Unterschrieben";
                                }

                                result.CanNotifyLecturer = true;
                                result.FilePath = fileInfo.FullName;
                            }
                            else
                            {
                                s_log.Warn("Approve Document - Dokument konnte nicht gefunden werden.\r\n" + fileInfo.FullName);
                            }
                        }
                        else if (request.ActionKind == ApproveDocumentAction.Rework)
                        {
                            record.Beschreibung += " - Zurückgewiesen";
                            affectedRows = dbContext.Connection.UpdateOnly<DOZ_KURS>(new DOZ_KURS(false)
                            {
                                Reklamation_Dat = DateTime.Today,
                                Reklamation_Von = _configurationManager.Settings.TargetSystemOptions.UserId,
                            }, q => new { q.Reklamation_Dat, q.Reklamation_Von },
                                where: x => x.KURS == courseId.LocalId && x.DOZENT == lecturerId);
                        }

                        s_log.Debug($"ApproveDocumentAction {request.ActionKind} affected {affectedRows} rows.");
                    }
                }
            }

            result.Header = record.Beschreibung;
            result.Body += Environment.NewLine + record.INFO;
            result.Body += "\r\n\r\nDer Vertrag kann im Verwaltungsprogramm in den Dokumenten der Kursleitung abgerufen werden.";
        }

        public string CheckForExistingContract(IOrmLiteDbContext dbContext, InternalReport report, GlobalId courseId, GlobalId lecturerId)
        {
            return null;
        }

        #endregion

        /// <summary>
        /// Throws FileNotFoundException when the file is gone, which callers either pass on or use
        /// to skip the row. Minimal mode skips reading the file content. SizeKb is fractional: 1536
        /// bytes gives 1.5.
        /// </summary>
        private DocumentFile ToDocumentFile(DAT_DOC doc, bool minimal = false)
        {
            var f = new DocumentFile();
            var fileInfo = new FileInfo(Path.Combine(doc.PfadDok, doc.DatNamDok));
            if (!fileInfo.Exists)
            {
                throw new FileNotFoundException($"Datei kann nicht gefunden werden. '{fileInfo.FullName}'");
            }

            f.FilePath = fileInfo.FullName;
            f.SizeKb = fileInfo.Length / 1024d;
            if (!minimal)
            {
                var file = File.ReadAllBytes(fileInfo.FullName);
                f.Data = Convert.ToBase64String(file);
            }

            // Only the three known document types get an owner; for other types OwnerType and
            // OwnerId keep their defaults.
            if (doc.Typ.IsIn("D_D", "D_K", "D_T"))
            {
                f.OwnerType = MappingHelpers.ToOwnerType(doc.Typ);
                f.OwnerId = GetOwnerId(doc);
            }

            f.Filename = doc.DatNamDok.RemoveGuids();
            f.Name = doc.DatNamDok;
            f.Description = doc.Beschreibung;
            f.UploadDate = doc.ERSTELLTAM;
            f.Id = _state.GlobalizeId(GlobalId.DocumentsType, doc.LfdNr.ToString() ?? "");
            // Upper-cased extension without the dot: "a.pdf" gives "PDF".
            f.Filetype = Path.GetExtension(doc.DatNamDok).ToUpper().Substring(1);
            f.CourseId = doc.Knr;
            f.Group = GetDocumentGroup(doc.PfadDok, f.OwnerId.LocalId);
            return f;
        }

        /// <summary>
        /// Course documents take their owner from Knr, attendee documents from Nr as a person, and
        /// every other type from Nr as a lecturer.
        /// </summary>
        private GlobalId GetOwnerId(DAT_DOC doc)
        {
            if (doc.Typ == "D_K")
            {
                return _state.GlobalizeId(GlobalId.CourseType, doc.Knr);
            }

            if (doc.Typ == "D_T")
            {
                return _state.GlobalizeId(GlobalId.PersonType, doc.Nr);
            }

            return _state.GlobalizeId(GlobalId.LecturerType, doc.Nr);
        }

        /// <summary>
        /// The check ignores case through ToUpper, so "report.Pdf" passes. A name without an
        /// extension, or one ending in ".txt", is rejected.
        /// </summary>
        private static bool IsAllowedExtension(string path)
        {
            var ext = Path.GetExtension(path);
            if (string.IsNullOrEmpty(ext))
            {
                return false;
            }

            return ext.ToUpper().IsIn(".JPEG", ".JPG", ".PNG", ".ZIP", ".DOC", ".DOCX", ".PDF", ".XLS", ".XLSX", ".TIFF", ".PPT", ".PPTX");
        }
    }
}

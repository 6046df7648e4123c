/*
 * Manages documents that exist as files under the OLE directory and as OLELOG rows that point to
 * them. Uploads and archived lecturer reports are written below a base directory into KURS or DOZ
 * subfolders and then registered with CreateOle. Listing and download map OLELOG rows back to
 * files and work out the owner from the folder, or else from the database. Global owner ids are
 * first turned into the local SID stored on OLELOG rows. For a lecturer this is the lecturer
 * assignment id when a course context is given, and the lecturer's DOZENT_ID otherwise. Contract
 * approval stamps the contract PDF, saves the contract row and builds the data for the
 * notification mail.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ServiceStack;
using ServiceStack.Logging;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    /// <summary>
    /// Repository for CRUD operations documents and files.
    /// </summary>
    public class DocumentExchangeRepository : IDocumentExchangeRepository
    {
        /// <summary>
        /// Subfolder names below the base directory. DeriveOwnerType and ListDocuments recognise a
        /// file's owner kind by these path segments, so files already stored under other names
        /// would no longer be recognised.
        /// </summary>
        public const string FOLDER_COURSE = "KURS";
        public const string FOLDER_LECTURER = "DOZ";

        private static readonly ILog s_log = LogManager.GetLogger(typeof (DocumentExchangeRepository));
        private readonly IConfigurationManager _config;
        /// <summary>
        /// Root for all OLE files. OLELOG NAME and VERTRAG OLE_DATEI values are resolved relative
        /// to it, and it must exist when the repository is built.
        /// </summary>
        private readonly string _oleDir;
        /// <summary>
        /// Directory under which the KURS and DOZ subfolders are created. It is either the
        /// configured absolute DocumentsBasePath or that value combined with _oleDir.
        /// </summary>
        private readonly string _baseDir;
        private readonly cyvivanConnectState _state;
        private readonly IPathProvider _pathProvider;
        private readonly PdfHelper _pdfHelper;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentExchangeRepository"/> class.
        /// </summary>
        /// <param name="configurationManager">The configuration manager.</param>
        /// <param name="state">The state.</param>
        /// <param name="pathProvider"></param>
        /// <exception cref="BadConfigException">OLE-Log-Verzeichnis wurde in Konfiguration nicht eingerichtet.</exception>
        public DocumentExchangeRepository(IConfigurationManager configurationManager, cyvivanConnectState state, IPathProvider pathProvider)
        {
            _config = configurationManager;
            _oleDir = configurationManager.Settings.NotificationOptions.LissyOleDirUnc;
            _state = state;
            _pathProvider = pathProvider;
            // Without configuration the PDF helper falls back to QuickPdfVersion.V11.
            _pdfHelper = new PdfHelper(_config?.Settings.NotificationOptions.QuickPdfVersion??QuickPdfVersion.V11);

            // The directory must exist at construction time, so a missing share fails here instead
            // of on the first file access.
            if (string.IsNullOrWhiteSpace(_oleDir) || !Directory.Exists(_oleDir))
                throw new BadConfigException("OLE-Log-Verzeichnis wurde in Konfiguration nicht eingerichtet.");

            // The default is written back into the shared settings, so ListDocuments, which reads
            // DocumentsBasePath directly, sees the same value.
            if (string.IsNullOrWhiteSpace(configurationManager.Settings.LecturerAccountOptions.DocumentsBasePath))
                configurationManager.Settings.LecturerAccountOptions.DocumentsBasePath = "Web-Portal";

            // Example: DocumentsBasePath "Web-Portal" with _oleDir "X:\ole" gives
            // "X:\ole\Web-Portal". A rooted path is used as it is.
            if (!Path.IsPathRooted(configurationManager.Settings.LecturerAccountOptions.DocumentsBasePath))
                _baseDir = Path.Combine(_oleDir, configurationManager.Settings.LecturerAccountOptions.DocumentsBasePath);
            else
                _baseDir = configurationManager.Settings.LecturerAccountOptions.DocumentsBasePath;
        }

        /// <summary>
        /// Lists all documents by given owner type and owner id with metadata only.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="ownerType">Type of the owner.</param>
        /// <param name="ownerId">The owner (identifier).</param>
        /// <param name="contextId">An optional context id required to distinguish further depending objects -> e.g. the course id is mandatory for listing all documents of a lecturer in the right context.</param>
        /// <param name="userAccountRoles"></param>
        /// <param name="months">The count of months -12 months is default</param>
        /// <param name="group"></param>
        /// <returns>All document links for given owner id.</returns>
        public List<DocumentFile> ListDocuments(IOrmLiteDbContext dbContext, OwnerType ownerType, GlobalId ownerId, GlobalId contextId, List<UserAccountRole> userAccountRoles, int months = 12, string group = null)
        {
            // Validates the owner id and turns it into the SID used on OLELOG rows. This throws
            // for invalid ids or unknown lecturer records.
            var ownerIdLocal = GetLocalDocumentOwnerId(dbContext, ownerType, ownerId, contextId);
            var entries = dbContext.GetOlelogsByOwnerId(ownerIdLocal);
            // Keeps only entries that have an allowed extension, whose NAME contains
            // DocumentsBasePath\DOZ or DocumentsBasePath\KURS, and whose DATUM is later than now
            // minus months. With months = 12, anything a year old or older is dropped.
            entries.RemoveAll(d =>
            {
                if (IsAllowedExtension(d.NAME))
                {
                    // The match uses the relative DocumentsBasePath as a substring, because NAME
                    // is stored relative to _oleDir.
                    if (d.NAME.Contains(Path.Combine(_config.Settings.LecturerAccountOptions.DocumentsBasePath, FOLDER_LECTURER)) || d.NAME.Contains(Path.Combine(_config.Settings.LecturerAccountOptions.DocumentsBasePath, FOLDER_COURSE)))
                    {
                        return d.DATUM <= DateTime.Now.AddMonths(-months);
                    }
                }

                return true;
            });
            var result = new List<DocumentFile>();
            foreach (var d in entries)
            {
                // A row whose file is missing or cannot be mapped is logged and skipped, so one
                // broken entry does not fail the whole listing.
                try
                {
                    var link = ToDocumentFile(d, ownerType, ownerId);
                    result.Add(link);
                }
                catch (Exception ex)
                {
                    s_log.Warn($"Ignoring error during documentfile listing ({d.Id}: {d.NAME})", ex);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets all documents of given document ids.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="documentIds">The document ids.</param>
        /// <returns>All document</returns>
        /// <exception cref="cyvivanConnectArgumentException"></exception>
        /// <exception cref="System.NotImplementedException">Der Download von mehrerer Dateien wird derzeit noch nicht unterstützt.</exception>
        public DocumentFile GetFirstDocument(IOrmLiteDbContext dbContext, List<GlobalId> documentIds)
        {
            // Only exactly one id is served. It must parse to a positive integer and its OLELOG
            // row must exist.
            if (documentIds.IsNullOrEmpty())
                throw new cyvivanConnectArgumentException($"{documentIds} must not be empty.");

            if (documentIds.Count > 1)
                throw new NotImplementedException("Der Download von mehrerer Dateien wird derzeit noch nicht unterstützt.");

            int id = StringHelper.ToInt(documentIds[0].LocalId);
            if (id <= 0)
                throw new cyvivanConnectArgumentException($"Document id '{id}' invalid.");

            var doc = dbContext.GetOlelogById(id);
            if (doc == null)
                throw new NotFoundException($"Dokument '{id}' wurde nicht gefunden.");

            // Uses the overload that derives owner type and owner id from the file path or the
            // database, and returns the file contents as base64.
            return ToDocumentFile(dbContext, doc, true);
        }

        /// <summary>
        /// Saves the document (file).
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="request"></param>
        /// <returns>The document file as metadata and eventually the full file as base64 encoded byte array.</returns>
        public DocumentFile SaveDocument(IOrmLiteDbContext dbContext, UploadDocument request)
        {
            // Resolving the owner first means an invalid owner, or a lecturer without a matching
            // record, throws before anything is written to disk.
            int ownerId = GetLocalDocumentOwnerId(dbContext, request.OwnerType, request.OwnerId, request.ContextId);
            request.Filename = PathHelper.ClearFileName(request.Filename, "_-_");
            // The target directory is _baseDir\KURS or _baseDir\DOZ plus the cleaned local owner
            // id. GetSubFolderName throws for any other owner type before a directory is created.
            var dir = Path.Combine(_baseDir, GetSubFolderName(request.OwnerType), PathHelper.ClearFileName(request.OwnerId.LocalId, "_-_"));
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            if (!dir.EndsWith(@"\"))
                dir += @"\";
            string path = Path.Combine(dir, request.Filename);
            var file = new FileInfo(path);
            // Invalid base64 throws here. An empty payload writes nothing, and an existing file
            // with the same name is overwritten by WriteAllBytes.
            byte[] buffer = Convert.FromBase64String(request.Filedata);
            if (!buffer.IsNullOrEmpty())
                File.WriteAllBytes(path, buffer);
            // Registers the file path as an OLELOG row for the local owner id, with a fixed note
            // and the LISSY user id. The row is then mapped back using the caller's owner type and
            // global id.
            var olelog = dbContext.CreateOle(ownerId, "Hochgeladen über das cyvivan.Connect Portal.", path, _oleDir, _config.GetLissyUserId());
            s_log.Info($"Datei wurde gespeichert ({file.FullName}).");

            return ToDocumentFile(olelog, request.OwnerType, request.OwnerId);
        }

        /// <summary>
        /// Saves the lecturer document (eg. a report).
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="report">The report.</param>
        /// <param name="courseId">The course id.</param>
        /// <param name="lecturerId">The lecturer id.</param>
        /// <param name="tmpPath">The temporary source path.</param>
        /// <param name="tmp">Indicates whether this OLE only exists in a temporary fashion which means it is deleted with next run.</param>
        /// <returns>The (global) archived document id</returns>
        /// <exception cref="cyvivanConnectArgumentException">Cannot get lecturer assignment for course {courseId.ToInt()} and lecturer {lecturerId.ToInt()} to save OLE for report '{report.Name}'.</exception>
        public GlobalId SaveLecturerDocument(IOrmLiteDbContext dbContext, InternalReport report, GlobalId courseId, GlobalId lecturerId, string tmpPath, bool tmp = false)
        {
            // GetLecturerAssignmentId already throws when no assignment exists, so the check below
            // only catches a non-positive id.
            var lecturerAssignmentId = GetLecturerAssignmentId(dbContext, courseId, lecturerId);
            if (lecturerAssignmentId <= 0)
                throw new cyvivanConnectArgumentException($"Cannot get lecturer assignment for course {courseId.ToInt()} and lecturer {lecturerId.ToInt()} to save OLE for report '{report.Name}'.");

            // The name is built from the report name, the course and lecturer local ids and a
            // timestamp to the second. It is cleaned with an empty replacement and keeps the temp
            // file's extension. Example: report "Liste", course 12, lecturer 34 gives
            // "Liste-12-34-" followed by the timestamp and ".pdf" before cleaning.
            var fileName = PathHelper.ClearFileName($"{report.Name}-{courseId.LocalId}-{lecturerId.LocalId}-{DateTime.Now:yyyy_MM_dd_HHmmss}", "") + Path.GetExtension(tmpPath);
            // The final location comes from the path provider under the configured
            // ArchivePathStrategy. It receives _baseDir, DOZ and the lecturer's global id string
            // as subdirectories.
            var fullPath = _pathProvider.GetPath(fileName, _config.Settings.NotificationOptions.ArchivePathStrategy,
                type: FOLDER_LECTURER, subDirectories: new[] { _baseDir, FOLDER_LECTURER, lecturerId.ToString() });
            s_log.Debug($"Archiving '{report}' to '{fullPath}'");
            // File.Copy without overwrite throws if the target already exists; the timestamp in
            // the name keeps separate runs apart.
            File.Copy(tmpPath, fullPath);
            // For temporary documents the assignment id is negated, so assignment 57 is stored as
            // owner -57. This keeps such rows apart from the regular owner id.
            var ole = dbContext.CreateOle(lecturerAssignmentId * (tmp ? -1 : 1),
                $"Listendruck von '{report.Name}' über cyvivan.Connect", fullPath,
                _oleDir, _config.GetLissyUserId());
            s_log.Info($"'{report}' has been archived successfully to ('{fullPath}').");
            // The new OLELOG id is returned as a documents-type global id.
            return _state.GlobalizeId(GlobalId.DocumentsType, ole.Id.ToString());
        }

        /// <summary>
        /// Deletes the documents.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="documentIds">The ids of OLELOG records.</param>
        /// <param name="ownerId"></param>
        /// <exception cref="cyvivanConnectArgumentException"></exception>
        public void DeleteDocuments(IOrmLiteDbContext dbContext, List<GlobalId> documentIds, string ownerId)
        {
            // Ids that do not parse to a positive integer are dropped silently; the call fails
            // only when none remain.
            var ids = documentIds.Safe().Select(x => StringHelper.ToInt(x.LocalId)).Where(x => x > 0).ToArray();

            if (ids.Length == 0)
                throw new cyvivanConnectArgumentException("No valid id was passed to function.");

            // Only the OLELOG rows are removed here; this method does not touch the files on disk.
            dbContext.DeleteOlelogsByIds(ids);
            s_log.Info("OLELOG entries deleted: " + ids.Select(x => x.ToString()).ConcatStrings(", "));
        }

        /// <summary>
        /// Handle the approve document request and create the mail request.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="request">The complete request</param>
        /// <returns></returns>
        public CoursePlanningMailResult SaveApproval(IOrmLiteDbContext dbContext, ApproveDocument request)
        {
            var result = new CoursePlanningMailResult();
            // The local part of DocumentId is used as the VERTRAG primary key.
            var vertrag = dbContext.Connection.SingleById<VERTRAG>(request.DocumentId.ToInt());
            if (vertrag == null)
                throw new NotFoundException("Vertrag wurde nicht unter der DokumentenId " + request.DocumentId.LocalId + " gefunden");
            string courseName = "";
            string statusMsg = "";
            // The contract is changed only when all of these hold: the action is Approve or
            // DenyContract, the owner is a lecturer or person with a positive id, and ActionParams
            // contains CourseId. Any other request only gets a header and body built from the
            // request.
            if (request.ActionKind == ApproveDocumentAction.Approve || request.ActionKind == ApproveDocumentAction.DenyContract)
            {

                if (!request.OwnerId.IsEmpty())
                {
                    if (request.OwnerId.TypeCode.IsIn(GlobalId.LecturerType, GlobalId.PersonType) && !(request.ActionParams).IsNullOrEmpty())
                    {
                        int ownerId = request.OwnerId.LocalId.ToInt();
                        if (ownerId > 0 && (request.ActionParams).TryGetValue("CourseId", out object v))             //Kurs Nr
                        {
                            var courseId = GlobalId.Parse(v?.ToString());
                            var course = dbContext.Connection.SingleById<KURS>(courseId.ToInt());
                            var lecturer = dbContext.Connection.SingleById<ADRESSEN>(ownerId);
                            result.Body = $"Kursleitung: {lecturer?.VORNAME} {lecturer?.NAME}\r\nKursnummer: {course.KNR}";
                            courseName = $" (Kursleitung: {lecturer?.VORNAME} {lecturer?.NAME}, Kursnummer: {course.KNR})";
                            result.CourseId = courseId;
                            // HpmMailTo is set only when the address returned by GetFbLeiterMail
                            // passes the email check.
                            var leiter = WvHelper.GetFbLeiterMail(dbContext, courseId.LocalId);
                            if (StringHelper.IsValidEmail(leiter))
                                result.HpmMailTo = leiter;
                            if (request.ActionKind == ApproveDocumentAction.Approve)
                            {
                                //Vertrag annehmen
                                statusMsg = "- Vertrag angenommen";
                                vertrag.ANGENOMMEN_DATUM = DateTime.Now;
                                // OLE_DATEI is relative to _oleDir.
                                var file = new FileInfo(Path.Combine(_oleDir, vertrag.OLE_DATEI));
                                if (file.Exists)
                                {
                                    bool signed = false;
                                    // Without signature data, the PDF is stamped with a text
                                    // naming the lecturer and the current date and time as an
                                    // electronic confirmation. With signature data, the decoded
                                    // bytes are stamped instead.
                                    if (string.IsNullOrEmpty(request.SignatureData64))
                                    {
                                        //Eletronisch bestätigt
                                        var elSign = $"gez. {lecturer.VORNAME} {lecturer.NAME}\r\n" +
                                                     $"(wurde am {DateTime.Now:dd.MM.yyyy} um {DateTime.Now:HH:mm} " +
                                                     "elektronisch bestätigt und ist deshalb ohne Unterschrift gültig)";
                                        signed = _pdfHelper.StampPdf(file.FullName, null, elSign);
                                    }
                                    else
                                    {
                                        //Signiert
                                        byte[] signature = string.IsNullOrEmpty(request.SignatureData64)
                                            ? null
                                            : Convert.FromBase64String(request.SignatureData64);
                                        signed = _pdfHelper.StampPdf(file.FullName, signature);
                                    }

                                    // The status text gets " und unterschrieben" only when
                                    // StampPdf reports success.
                                    if (signed)
                                    {
                                        statusMsg += " und unterschrieben";
                                    }

                                    // CanNotifyLecturer and FilePath are set whenever the contract
                                    // file exists, whether or not stamping succeeded.
                                    result.CanNotifyLecturer = true;
                                    result.FilePath = file.FullName;
                                }
                                else
                                {
                                    // If the file is missing, ANGENOMMEN_DATUM stays set and is
                                    // still saved below.
                                    s_log.Warn("Approve Document - Dokument konnte nicht gefunden werden.\r\n" + file.FullName);
                                }

                            }
                            else if (request.ActionKind == ApproveDocumentAction.DenyContract)
                            {
                                //Vertrag ablehnen
                                statusMsg = "- Vertrag abgelehnt";
                                vertrag.ABGELEHNT_DATUM = DateTime.Now;
                                // A reason is stored only for a note that is not blank, and it
                                // gets a fixed prefix.
                                if (!request.Note.IsNullOrEmptyAfterTrim())
                                    vertrag.RUECKMELDUNG_GRUND = "Hinweis der Kursleitung: " + request.Note;
                            }
                            // Saved for both actions after the date fields are set.
                            dbContext.Connection.Save(vertrag);
                        }
                    }
                }
            }

            // Example: Header "Vertrag", lecturer "A B", course number "K1", approved and signed
            // gives "Vertrag (Kursleitung: A B, Kursnummer: K1)- Vertrag angenommen und
            // unterschrieben".
            result.Header = request.Header + courseName + statusMsg;
            // The lecturer and course lines, the request note and a fixed closing sentence are
            // joined with blank lines between them.
            result.Body = StringHelper.JoinIfNotNullOrEmpty("\r\n\r\n", result.Body, request.Note, "Der Vertrag kann im Verwaltungsprogramm abgerufen werden.");

            return result;
        }

        /// <summary>
        /// Looks up a contract for the course and lecturer through the configurable
        /// Lecturers/CheckExistingContract SQL template. It returns the full path of the contract's
        /// OLE file when that file exists. It returns null when the template is missing or blank,
        /// no contract matches, or the file is absent.
        /// </summary>
        public string CheckForExistingContract(IOrmLiteDbContext dbContext, InternalReport report, GlobalId courseId, GlobalId lecturerId)
        {
            VERTRAG vertrag = null;
            var sqlQuery = _config.SqlTemplates.GetQuery("Lecturers", "CheckExistingContract", default(SqlCommandType));
            if (sqlQuery != null && !sqlQuery.Statement.IsNullOrEmptyAfterTrim())
            {
                var param = new { kursId = courseId.ToInt(), dozAdrId = lecturerId.ToInt() };
                // The template must use the named parameters kursId and dozAdrId.
                vertrag = dbContext.Connection.Single<VERTRAG>(sqlQuery.Statement, param);
            }

            if (vertrag != null && !vertrag.OLE_DATEI.IsNullOrEmptyAfterTrim())
            {
                var fileName = Path.Combine(_oleDir, vertrag.OLE_DATEI);
                if (File.Exists(fileName))
                    return fileName;
            }

            return null;
        }

        /// <summary>
        /// Turns a global owner id into the local SID used on OLELOG rows and throws when the id is
        /// not a positive integer. Course and other owners keep their local id; lecturers are
        /// mapped as described below.
        /// </summary>
        private static int GetLocalDocumentOwnerId(IOrmLiteDbContext dbContext, OwnerType ownerType, GlobalId ownerId, GlobalId contextId)
        {
            int ownerIdLocal = StringHelper.ToInt(ownerId.LocalId);
            if (ownerIdLocal <= 0)
                throw new cyvivanConnectArgumentException($"OwnerId '{ownerId}' is invalid.");

            if (ownerType == OwnerType.Lecturer)
            {
                // Depending of the file save mode (either all documents in KURS or DOZ folders),
                // the id being shared depends on the contextId. Either the lecturer course assignment
                // id to reference uniquely all course documents for one lecturer in one document folder
                // or the lecturer id itself to show documents from either context in prior context.
                if (contextId.IsCourseId())
                    ownerIdLocal = GetLecturerAssignmentId(dbContext, contextId, ownerId);
                else
                {
                    // Without a course context, the lecturer's address id is replaced by the
                    // DOZENT_ID of that ADRESSEN record. For example, address 34 with DOZENT_ID 7
                    // gives 7. A missing record or a zero value throws.
                    ownerIdLocal = dbContext.Connection.Single(dbContext.Connection.From<ADRESSEN>().Select(x => x.DOZENT_ID).Where(x => x.Id == ownerIdLocal).Limit(1))?.DOZENT_ID ?? 0;
                    if (ownerIdLocal <= 0)
                        throw new NotFoundException($"Lecturer record '{ownerId}' not found.");
                }
            }

            return ownerIdLocal;
        }

        /// <summary>
        /// Finds the DOZENT2KURS id that links the course to the lecturer whose ADRESSEN id is
        /// given, joined via DOZENT_ID. Both ids must be positive and a row must exist, otherwise
        /// it throws, so callers never receive a value below 1.
        /// </summary>
        private static int GetLecturerAssignmentId(IOrmLiteDbContext dbContext, GlobalId courseId, GlobalId lecturerId)
        {
            var kursId = StringHelper.ToInt(courseId.LocalId);
            var dozAdrId = StringHelper.ToInt(lecturerId.LocalId);
            if (kursId < 1 || dozAdrId < 1)
                throw new cyvivanConnectArgumentException($"LecturerId '{lecturerId}' and courseId '{courseId}' must both contain valid integer values.");

            var query = dbContext.Connection.From<DOZENT2KURS>().Join<ADRESSEN>((d2k, adr) =>
                d2k.DOZENT_ID == adr.DOZENT_ID && adr.DOZENT_ID > 0 && d2k.KURS_ID == kursId && adr.Id == dozAdrId).Limit(1).Select(x => x.Id);
            var assign = dbContext.Connection.Single<DOZENT2KURS>(query);
            if (assign == null || assign.Id < 1)
                throw new NotFoundException($"Lecturer assignment record not found for lecturerId='{lecturerId}' and courseId='{courseId}'");

            return assign.Id;
        }

        /// <summary>
        /// The comparison ignores case through ToUpper, so "Bericht.Pdf" is allowed. Names without
        /// an extension, and extensions such as ".txt", are rejected.
        /// </summary>
        private static bool IsAllowedExtension(string path)
        {
            var extension = Path.GetExtension(path);
            if (string.IsNullOrEmpty(extension))
                return false;

            return extension.ToUpper().IsIn(".JPEG", ".JPG", ".PNG", ".ZIP", ".DOC", ".DOCX", ".PDF", ".XLS", ".XLSX", ".TIFF", ".PPT", ".PPTX");
        }

        /// <summary>
        /// The owner type comes from the folder under _baseDir, or else from whether SID matches a
        /// KURS or DOZENTEN id. An Unknown result makes ToGlobalIdType throw.
        /// </summary>
        private DocumentFile ToDocumentFile(IOrmLiteDbContext dbContext, OLELOG olelog, bool includeData = false)
        {
            var path = Path.Combine(_oleDir, olelog.NAME);
            var ownerType = DeriveOwnerType(path);
            ownerType = ownerType == OwnerType.Unknown ? DeriveOwnerTypeThroughOLELOG(dbContext, olelog) : ownerType;
            var entityType = ToGlobalIdType(ownerType);
            // For lecturers, SID is first treated as a DOZENT_ID and mapped to its address id. If
            // nothing matches, SID is treated as a DOZENT2KURS id, and the assigned lecturer's
            // address id is used with the lecturer assignment type. If both lookups fail, the
            // owner id is 0.
            var ownerId = olelog.SID;
            if (ownerType == OwnerType.Lecturer)
            {
                //If ownerType is lecturer but there is no matching adress record by DOZ_ID then fetch lecturer mapping 
                ownerId = dbContext.Connection.Single(dbContext.Connection.From<ADRESSEN>().Select(x => x.Id).Where(x => x.DOZENT_ID == ownerId).Limit(1))?.Id ?? 0;
                if (ownerId == 0)
                {
                    var query = dbContext.Connection.From<ADRESSEN>().Join<DOZENT2KURS>(
                        (adr, d2k) => adr.DOZENT_ID == d2k.DOZENT_ID && d2k.Id == olelog.SID).Limit();
                    ownerId = dbContext.Connection.Single(query)?.Id ?? 0;
                    if (ownerId > 0)
                        entityType = GlobalId.LecturerAssignmentType;
                }
            }

            var ownerGlobalId = _state.GlobalizeId(entityType, ownerId.ToString());
            return ToDocumentFile(olelog, ownerType, ownerGlobalId, includeData);
        }

		private DocumentFile ToDocumentFile(OLELOG olelog, OwnerType ownerType, GlobalId ownerId, bool includeData = false)
		{
			// A missing file throws FileNotFoundException. ListDocuments catches this per entry,
			// while GetFirstDocument lets it reach its caller.
			var file = new FileInfo(Path.Combine(_oleDir, olelog.NAME));
			if (!file.Exists)
				throw new FileNotFoundException("Datei kann nicht gefunden werden. '" + file.FullName + "'");

			// SizeKb is fractional, so 1536 bytes gives 1.5. Filename is the stored name with
			// GUIDs removed, and Filetype is derived from the upper-case extension.
			var df = new DocumentFile()
			{
				Id = _state.GlobalizeId(GlobalId.DocumentsType, olelog.Id.ToString()),
				Name = file.Name,
				Filename = file.Name.RemoveGuids(),
				Description = olelog.NOTIZ,
				SizeKb = file.Length / 1024d,
				OwnerType = ownerType,
				OwnerId = ownerId,
				Filetype = file.Extension.ToUpper().Truncate(1, false),
				UploadDate = olelog.DATUM
			};

			if (includeData)
			{
				// The whole file is read into memory and base64-encoded, and only when includeData
				// is set.
				var fileData = File.ReadAllBytes(file.FullName);
				df.Data = Convert.ToBase64String(fileData);
			}

			return df;
		}

		/// <summary>
		/// The path passed in is _oleDir combined with NAME, so a match requires NAME to resolve
		/// below _baseDir. The comparison ignores case.
		/// </summary>
		private OwnerType DeriveOwnerType(string path)
        {
            if (path.StartsWith(Path.Combine(_baseDir, FOLDER_COURSE), StringComparison.OrdinalIgnoreCase))
                return OwnerType.Course;
            if (path.StartsWith(Path.Combine(_baseDir, FOLDER_LECTURER), StringComparison.OrdinalIgnoreCase))
                return OwnerType.Lecturer;
            return OwnerType.Unknown;
        }

        /// <summary>
        /// The course check comes first, so an SID that is both a KURS id and a DOZENTEN id counts
        /// as a course.
        /// </summary>
        private OwnerType DeriveOwnerTypeThroughOLELOG(IOrmLiteDbContext dbContext, OLELOG olelog)
        {
            if (dbContext.Connection.Exists<KURS>(k => k.Id == olelog.SID))
                return OwnerType.Course;
            if (dbContext.Connection.Exists<DOZENTEN>(doz => doz.Id == olelog.SID))
                return OwnerType.Lecturer;
            return OwnerType.Unknown;
        }

        /// <summary>
        /// Maps owner types to global id type codes for owner ids. Unknown and any unlisted value
        /// throw NotSupportedException.
        /// </summary>
        private string ToGlobalIdType(OwnerType ownerType)
        {
            switch (ownerType)
            {
                case OwnerType.Course:
                    return GlobalId.CourseType;
                case OwnerType.Lecturer:
                    return GlobalId.LecturerType;
                case OwnerType.Venue:
                    return GlobalId.VenuesType;
                case OwnerType.Organization:
                    return GlobalId.OrganizationType;
                case OwnerType.Unknown:
                default:
                    throw new NotSupportedException($"OwnerType '{ownerType}' is not supported.");
            }
        }

        /// <summary>
        /// Only course and lecturer uploads get a folder. Any other owner type throws before a
        /// directory is created.
        /// </summary>
        private static string GetSubFolderName(OwnerType ownerType)
        {
            if (ownerType == OwnerType.Course)
                return FOLDER_COURSE;
            if (ownerType == OwnerType.Lecturer)
                return FOLDER_LECTURER;
            throw new NotSupportedException($"Aktuell können nur Dokumente für Kursleitungen und Kurse hochgeladen werden. Der Wert '{ownerType}' wird noch nicht unterstützt.");
        }
    }
}

/*
 * Manages report definitions kept in database tables (REP, REPSC and the permission tables)
 * together with their layout files in the NotificationOptions.LLDir folder. The constructor
 * imports the bundled default reports; callers then edit report properties through
 * SetReportTemplate, upload single files or zip packages through ImportReportFile, and export
 * through PrepareExport. Imports of report definitions all pass through ImportReport, which
 * matches an existing row by id or label, creates one when nothing matches, backs up the previous
 * state as a zip, upserts both tables and writes the layout file. Backups and exports share
 * PrepareExport, and methods that change stored data end with TemplateCache.Clear().
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using ServiceStack;
using ServiceStack.Configuration;
using ServiceStack.Logging;
using ServiceStack.OrmLite;
using ServiceStack.Text;
using System.Xml.Linq;
using cyvivan.Connect.LISSY.BusinessLogic;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    using System.Xml;

    public partial class ReportRepository : ReportRepositoryBase
    {
        /// <summary>
        /// Upload file names are matched against these extensions after lower-casing, so ".ZIP" and
        /// ".zip" take the same branch.
        /// </summary>
        const string RTMPL_EXT = ".rtmpl";
        const string REPORT_DEF_TXT_EXT = ".txt";
        const string ZIP_EXT = ".zip";
        const string REPORT_DEF_XML_EXT = ".xml";
        /// <summary>
        /// Group names compared with BGRP.BGRP_BEZ when filtering reports by role and when granting
        /// or revoking permissions; a role maps to every BGRP row carrying this name.
        /// </summary>
        const string BGRP_NAME_DOZENTEN = "dozenten";
        const string BGRP_NAME_AUSSENSTELLE = "aussenstelle";
        static readonly ILog s_log = LogManager.GetLogger(typeof(ReportRepository));

        /// <summary>
        /// The default import runs once per construction, inside its own writable context that is
        /// disposed before the constructor returns.
        /// </summary>
        public ReportRepository(IConfigurationManager configurationManager, cyvivanVirtualPathProvider pathProvider, DbContextFactory dbContextFactory) : base(configurationManager, pathProvider, dbContextFactory, TimeSpan.FromMinutes(15))
        {
            // in the constructor, we have to import the default report templates.
            try
            {
                using (var dbContext = dbContextFactory.CreateDbContext(readOnly: false))
                {
                    ImportDefaultReports(dbContext);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the default import, including a missing LLDir or a missing layout
                // file, is only logged, so the repository is still constructed, but reports after
                // the failing one are not imported.
                log.Error("Could not import default reports", ex);
            }
        }

        /// <summary>
        /// Only an existing report can be edited: the template's Id must parse as a positive
        /// integer, otherwise ReportingException is thrown. The row is loaded with role All and
        /// inactive reports included, so any report can be edited regardless of its web release
        /// flag. A failure in BackupReport here propagates and stops the update, whereas
        /// ImportReport only logs it. The order backup, overwrite, upsert, tags, permissions
        /// ensures the zip holds the state before any change.
        /// </summary>
        public override void SetReportTemplate(IOrmLiteDbContext dbContext, InternalReport template)
        {
            // currently, only editing of report properties is supported. No creation of new reports, nor changing of report layout.

            if (Int32.TryParse(template.Id, out var repId) && repId > 0)
            {
                // load existing report
                var rep = LoadRawReport(dbContext, repId, UserAccountRole.All);
                if (rep == null)
                {
                    throw new NotFoundException($"Could not find report with id = {template.Id}.");
                }

                // create backup
                BackupReport(rep);

                // overwrite info from template (except layout)
                rep.PopulateWithReport(template);


                // save core report data
                UpdateReport(dbContext, rep);

                // save tags
                UpdateTags(dbContext, repId, template.Tags); // this is an expensive operation, so maybe we should move this into a separate webservice (also, any other expensive update goes into its own service).

                // save permissions
                UpdateReportPermissions(dbContext, rep.Id, template, UserAccountRole.Lecturer);
                // Only the Lecturer and Branch roles are synced; each call either grants or
                // revokes that group's access depending on whether template.Roles contains the
                // role.
                UpdateReportPermissions(dbContext, rep.Id, template, UserAccountRole.Branch); // Note: Aussenstelle accounts include NEB-accounts and WebLehre-accounts.

                TemplateCache.Clear();
            }
            else
            {
                throw new ReportingException("Creation of report is not supported. Use import function (-> zip file) instead.");
            }
        }

        /// <summary>
        /// Always throws; no report row is ever deleted through this repository.
        /// </summary>
        public override void DeleteReportTemplate(IOrmLiteDbContext dbContext, string reportId)
        {
            throw new ReportingException("Deletion of report is not yet supported.");
        }


        /// <summary>
        /// Default reports are read from a folder per database type, e.g. a DbType printing as
        /// "SqlServer" gives ReportTemplates/de-DE/LISSY/SQLSERVER. LLDir is only required when at
        /// least one xml file exists there, so an empty folder imports nothing without touching the
        /// configuration.
        /// </summary>
        private void ImportDefaultReports(IOrmLiteDbContext dbContext)
        {
            var xmlFiles = TemplateFolder.LoadFiles($"ReportTemplates/de-DE/LISSY/{dbContext.DbType.ToString().ToUpper()}", "*.xml", 1);
            
            if (xmlFiles.Any())
            {
                var lldir = _configurationManager.Settings.NotificationOptions?.LLDir;
                if (string.IsNullOrWhiteSpace(lldir) || !Directory.Exists(lldir))
                {
                    throw new BadConfigException("NotificationOptions.LLDir not found.");
                }

                foreach (var xmlFile in xmlFiles)
                {
                    // Evaluated before the stream is opened, so the same flag decides whether both
                    // the layout files and the xml itself are copied.
                    var isResourceFile = IsResourceFile(xmlFile);
                    using (var xmlStream = xmlFile.OpenRead())
                    {
                        var defaultReports = ExtractReportsFromStream(xmlStream);
                        
                        // Every Liste entry in one xml is imported separately, and its layout file
                        // must sit in the same folder as the xml; if it is missing the
                        // FileNotFoundException ends the whole import.
                        foreach (var defaultReport in defaultReports)
                        {
                            // lrp files are optional.
                            var lstFile = xmlFile.Directory.GetFile(defaultReport.GetFileName()) ?? throw new FileNotFoundException(String.Format("LST file for '{0}' not found.", defaultReport), defaultReport.GetFileName());

                            // The virtual file is wrapped in IFile so ImportReport can treat it
                            // like a file on disk.
                            ImportReport(dbContext, defaultReport, new VirtualFileWrapper(lstFile));

                            if (isResourceFile)
                            {
                                // Layout files are copied with Encoding.Unicode, matching the
                                // UTF-16 text ImportReport writes into LLDir.
                                CopyResourceFile(lstFile, "de-DE", Encoding.Unicode);
                            }
                        }
                    }

                    if (isResourceFile)
                    {
                        // The xml copy runs after its read stream has been disposed.
                        CopyResourceFile(xmlFile, "de-DE", Encoding.UTF8);
                    }
                }
            }
        }


        /// <summary>
        /// Loads with role All and inactive reports included; an id that finds no row passes null
        /// on to the private overload.
        /// </summary>
        public override List<string> PrepareExport(IOrmLiteDbContext dbContext, string reportId)
        {
            var rep = LoadRawReport(dbContext, reportId.ToInt(), UserAccountRole.All);
            return PrepareExport(rep);
        }

        
        /// <summary>
        /// The branch is chosen by the lower-cased file extension: .rtmpl, .txt, .xml and .zip are
        /// report definitions, and any other extension is stored as a raw layout file in LLDir.
        /// Every branch except an empty xml ends with TemplateCache.Clear().
        /// </summary>
        public override void ImportReportFile(IOrmLiteDbContext dbContext, string reportId, string fileName, string base64Content, string culture = "de-DE")
        {
            if (Path.GetExtension(fileName).ToLowerSafe() == RTMPL_EXT)
            {
                // Only the presence of reportId is checked here; the report actually updated is
                // the one named by the deserialized template's own Id.
                ServiceStack.AssertExtensions.ThrowIfNullOrEmpty(reportId, "ReportId missing: Single rtmpl file can only be imported for existing report.");

                // when only one Rtmpl is uploaded, this is either a backup, or an reporttemplate from an old system. In any case, we would treat this report as a wizard-like tempate. So, only import it if it refers to an existing report.
                var template = System.Convert.FromBase64String(base64Content).FromUtf8Bytes().DeserializeObject<InternalReport>(true);
                // SetReportTemplate rejects templates without a positive Id, so an rtmpl never
                // creates a report.
                SetReportTemplate(dbContext, template);
            }
            else if (Path.GetExtension(fileName).ToLowerSafe() == REPORT_DEF_TXT_EXT)
            {
                ServiceStack.AssertExtensions.ThrowIfNullOrEmpty(reportId, "ReportId missing: Single TXT file can only be imported for existing report.");

                // This is an old report definition (REPS.txt).
                var export = System.Convert.FromBase64String(base64Content).FromUtf8Bytes();
                var rep = new REP_WITH_SC();
                // The legacy text fills the metadata only; ImportReport is called without a layout
                // file, so LLDir is not touched.
                rep.PopulateFromLegacyReport(export);
                ImportReport(dbContext, rep);
            }
            else if (Path.GetExtension(fileName).ToLowerSafe() == REPORT_DEF_XML_EXT)
            {
                ServiceStack.AssertExtensions.ThrowIfNullOrEmpty(reportId, "ReportId missing: Single TXT file can only be imported for existing report.");

                // One xml file may describe several reports; entries with an empty REP_DATEI have
                // already been dropped by ExtractReportsFromStream.
                var reps = ExtractReportsFromXmlBase64(base64Content);
                if (reps.IsNullOrEmpty())
                {
                    s_log.Warn("No reports found in XML-File!");
                    // Returning here skips TemplateCache.Clear(), which is harmless because
                    // nothing was written.
                    return;
                }
                foreach (var rep in reps)
                {
                    ImportReport(dbContext, rep);
                }
            }
            else if (Path.GetExtension(fileName).ToLowerSafe() == ZIP_EXT)
            {
                // when a Zip is uploaded, this is most likely an export from this application - with all metadata inside.
                var zipPath = PathHelper.GenerateUniquePath(Path.Combine(PathHelper.CyvivanConnect_TempDir, Guid.NewGuid()+ZIP_EXT));
                // The upload is written to a uniquely named temp zip and unpacked into a fresh
                // Guid-named subfolder, so concurrent uploads never share files.
                File.WriteAllBytes(zipPath, System.Convert.FromBase64String(base64Content));
                var tmpFolder = PathHelper.GetSubFolder(PathHelper.CyvivanConnect_TempDir, Guid.NewGuid().ToString(), createIfMissing:false);
                ZipHelper.Unzip(zipPath, tmpFolder);
                // Metadata comes from the xml or txt files in the archive; layout files are
                // located afterwards by each report's GetFileName().
                var reports = ExtractReportMetaData(tmpFolder);
                foreach (var rep in reports)
                {
                    var lstPath = Path.Combine(tmpFolder, rep.GetFileName());
                    // The layout name comes from archive content, so the combined path is checked
                    // to stay within tmpFolder before it is read; a name like "..\x.lst" would
                    // resolve outside and is rejected.
                    if (!IsInsideFolder(tmpFolder, lstPath))
                    {
                        throw new ArgumentException($"Invalid report file name '{rep.GetFileName()}'.");
                    }
                    ImportReport(dbContext, rep, new FileSystemFile(lstPath));
                }
            }
            else
            {
                // otherwise Assume this is a representation of an lst (or lrp?) file. These files can be standalone.
                var llDir = _configurationManager.Settings.NotificationOptions.LLDir;
                // The caller's file name is combined with LLDir and must stay inside it; an
                // absolute file name would make Path.Combine return that path unchanged, which
                // IsInsideFolder then rejects.
                var path = Path.Combine(llDir, fileName);
                if (!IsInsideFolder(llDir, path))
                {
                    throw new ArgumentException($"Invalid file name '{fileName}'.", nameof(fileName));
                }
                if (File.Exists(path))
                {
                    // An existing layout is copied to the backup folder before being overwritten,
                    // so a bad upload can be reverted by hand.
                    BackupFile(path);
                }

                byte[] buffer = System.Convert.FromBase64String(base64Content);
                File.WriteAllBytes(path, buffer);
            }
            TemplateCache.Clear();
        }

        /// <summary>
        /// Always throws; layout files are never deleted through this repository.
        /// </summary>
        public override void DeleteReportFile(IOrmLiteDbContext dbContext, string fileName)
        {
            throw new NotSupportedException("Deletion of files is not yet supported.");
        }



        /// <summary>
        /// Builds the shared query behind LoadRawReport and GetRawReportByIdOrName. For a specific
        /// role the permission tables are inner-joined, so only reports linked to a group with that
        /// role's name are returned; for role All they are left-joined so reports without any
        /// permission rows still appear. Rows with REP_FORTYP "qrp" and ids of zero or below are
        /// always excluded.
        /// </summary>
        static SqlExpression<REP> CreateLoadReportsSqlBuilder(IOrmLiteDbContext dbContext, UserAccountRole role = UserAccountRole.All, bool onlyActive = true)
        {
            var sql = dbContext.Connection.From<REP>()
                                        .LeftJoin<REP, REPSC>((rep, sc) => rep.Id == sc.Id);

            if (role != UserAccountRole.All)
            {
                sql.Join<REP, BGRP_REP_RECHT>((rep, reprecht) => rep.Id == reprecht.REP_ID)
                    .Join<BGRP_REP_RECHT, BGRP>((r, b) => r.BGRP_ID == b.Id);
            }
            else
            {
                sql.LeftJoin<REP, BGRP_REP_RECHT>((rep, reprecht) => rep.Id == reprecht.REP_ID)
                    .LeftJoin<BGRP_REP_RECHT, BGRP>((r, b) => r.BGRP_ID == b.Id);
            }

            sql.LeftJoin<REP, SEL_QUERY>((rep, selQuery) => rep.SEL_QUERY_ID == selQuery.Id);
            sql.Where<REP>(x => x.REP_FORTYP != "qrp" && x.Id > 0);

            if (role != UserAccountRole.All)
            {
                switch (role)
                {
                    // Any other role value besides All adds no group filter but keeps the inner
                    // joins, so it returns reports linked to any group.
                    case UserAccountRole.Lecturer:
                        sql.And<BGRP>(x => x.BGRP_BEZ == BGRP_NAME_DOZENTEN);
                        break;
                    case UserAccountRole.Branch:
                        sql.And<BGRP>(x => x.BGRP_BEZ == BGRP_NAME_AUSSENSTELLE);
                        break;
                }
            }

            if (onlyActive)
            {
                // Only reports with REP_WEBFREIGABE "J" pass; the default is true here, but both
                // loaders below pass false unless told otherwise.
                sql.And<REP>(r => r.REP_WEBFREIGABE == "J");
            }

            return sql;
        }

        /// <summary>
        /// Returns the first matching row or null; with role All the left joins may yield one row
        /// per permission record, which FirstOrDefault collapses.
        /// </summary>
        REP_WITH_SC LoadRawReport(IOrmLiteDbContext dbContext, int repId, UserAccountRole role = UserAccountRole.All, bool onlyActive = false)
        {
            SqlExpression<REP> sql = CreateLoadReportsSqlBuilder(dbContext, role, onlyActive)
                .And<REP>(r => r.Id == repId);
            return dbContext.Connection.Select<REP_WITH_SC>(sql).FirstOrDefault();
        }

        /// <summary>
        /// Matches by id or by REP_FLABEL in one query, then prefers the id match. Example: repId
        /// 12 and name "X" with rows (7,"X") and (12,"Y") returns row 12; if no row has id 12, row
        /// 7 is returned by its label.
        /// </summary>
        REP_WITH_SC GetRawReportByIdOrName(IOrmLiteDbContext dbContext, int repId, string name, UserAccountRole role = UserAccountRole.All, bool onlyActive = false)
        {
            SqlExpression<REP> sql = CreateLoadReportsSqlBuilder(dbContext, role, onlyActive)
                .And<REP>(r => r.Id == repId || r.REP_FLABEL == name);
            List<REP_WITH_SC> results = dbContext.Connection.Select<REP_WITH_SC>(sql);
            if (results.TryGetFirstOrDefault(x => x.Id == repId, out REP_WITH_SC result) || 
                results.TryGetFirstOrDefault(x => x.REP_FLABEL == name, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Upserts both tables from the combined object: Update returns the affected row count, and
        /// zero means no row with that key exists, so the row is inserted instead. Each call
        /// assigns a new ROWID to both rows before writing.
        /// </summary>
        static void UpdateReport(IOrmLiteDbContext dbContext, REP_WITH_SC repSc)
        {
            if (repSc == null)
            {
                throw new ArgumentNullException(nameof(repSc));
            }

            // sadly, we cannoit use the automapper since the inherited repository structure will not work.
            var rep = repSc.ConvertTo<REP>();
            rep.ROWID = Guid.NewGuid();
            if (dbContext.Connection.Update(rep) == 0)
            {
                dbContext.Connection.Insert(rep);
            }

            var repsc = repSc.ConvertTo<REPSC>();
            repsc.ROWID = Guid.NewGuid();
            if (dbContext.Connection.Update(repsc) == 0)
            {
                dbContext.Connection.Insert(repsc);
            }
        }

        /// <summary>
        /// Grants or revokes one group's access to a report. A role other than Lecturer or Branch
        /// is logged and ignored. Granting is idempotent: both inserts are guarded by NOT EXISTS,
        /// so repeated calls add no duplicates. Revoking deletes only the BGRP_REP_RECHT rows of
        /// groups with that name; the REP_RECHT row stays. The SQL uses T-SQL features (newid,
        /// DELETE with a join alias) and binds repId and bgrpBez as parameters.
        /// </summary>
        static void UpdateReportPermissions(IOrmLiteDbContext dbContext, int repId, InternalReport rep, UserAccountRole requiredRole)
        {

            string bgrpBez;
            switch (requiredRole)
            {
                case UserAccountRole.Lecturer:
                    bgrpBez = BGRP_NAME_DOZENTEN;
                    break;
                case UserAccountRole.Branch:
                    bgrpBez = BGRP_NAME_AUSSENSTELLE;
                    break;
                default:
                    log.Warn($"Cannot update report permissions for role {requiredRole}");
                    return;
            }

            // A null Roles list counts as not containing the role, so the group's permissions are
            // removed.
            if (rep.Roles?.Contains(requiredRole) ?? false)
            {
                if (dbContext.Connection.ExecuteNonQuery($@"
insert into REP_RECHT(REP_ID, RECHT_ID, ROWID)
select @repId, 5, newid() 
from REP r
where r.REP_ID=@repId
and not exists (select 1 from REP_RECHT rr where rr.REP_ID=r.REP_ID and rr.RECHT_ID=5)                


insert into BGRP_REP_RECHT(REP_ID, RECHT_ID, BGRP_ID, ROWID)
select @repId, 5, b.BGRP_ID, newid()
from BGRP b
where b.BGRP_BEZ = @bgrpBez
and not exists(select 1 from BGRP_REP_RECHT brr where brr.BGRP_ID = b.BGRP_ID and brr.REP_ID = @repId and brr.RECHT_ID = 5)", new { repId, bgrpBez }) > 0)
                {
                    // Logged only when at least one row was inserted, so a repeated grant stays
                    // silent.
                    log.Info($"Permission records for report {repId}-{rep.Name} and group {bgrpBez} were created.");
                }
            }
            else
            {
                if (dbContext.Connection.ExecuteNonQuery($@"delete brr 
from BGRP_REP_RECHT brr inner join BGRP b on brr.BGRP_ID=b.BGRP_ID 
where b.BGRP_BEZ=@bgrpBez and brr.REP_ID=@repId
                ", new { repId, bgrpBez }) > 0)
                {
                    log.Info($"Permission records for report {repId}-{rep.Name} and group {bgrpBez} were deleted.");
                }
            }
        }

        /// <summary>
        /// Inserts a new REP row with default flags (active, web release "J"), a matching REPSC row
        /// with the same id, and a REP_RECHT row, then returns the id from GetNextREPId.
        /// ImportReport overwrites the metadata right after, so only flags the import does not set
        /// keep these values.
        /// </summary>
        int CreateRawReport(IOrmLiteDbContext dbContext)
        {
            int repId = dbContext.GetNextREPId();
            var rep = new REP()
                              {
                                  Id = repId,
                                  REP_NOTRANSLATOR = "N",
                                  REP_BEMERKUNG = "Angelegt über cyvivan.Connect",
                                  REP_AKTIV = "J",
                                  REP_FAVORIT = "N",
                                  REP_WEBFREIGABE = "J"
                              };
            dbContext.Connection.Insert(rep);

            var repsc = new REPSC
                              {
                                  Id = repId
                              };
            dbContext.Connection.Insert(repsc);

            dbContext.Connection.ExecuteNonQuery("INSERT INTO REP_RECHT ( [REP_ID] , [RECHT_ID] ) VALUES ( @id , 5 )", new {id = repId});
            return repId;
        }

        /// <summary>
        /// Imports metadata and an optional layout file. The target row is found by id or label;
        /// when none matches, a new row is created first so the later upsert always has an id.
        /// Backup failures of an existing report are logged and the import continues. With lstFile
        /// null only the database rows change.
        /// </summary>
        void ImportReport(IOrmLiteDbContext dbContext, REP_WITH_SC newRep, IFile lstFile=null)
        {
            // first get the reportInfo.
            var rep = GetRawReportByIdOrName(dbContext, newRep.Id, newRep.REP_FLABEL);
            if (rep == null)
            {
                s_log.Debug($"Import report {newRep} into new record.");
                rep = new REP_WITH_SC() {Id=CreateRawReport(dbContext)};
            }
            else
            {
                s_log.Debug($"Import report {newRep} into existing record {rep}.");
                // create backup of existing report before overwriting it.
                try
                {
                    BackupReport(rep);
                }
                catch (Exception ex)
                {
                    log.Warn("BackupReport: Beim Erstellen des Backups während des Imports eines Reports ist ein Fehler aufgetreten.", ex);
                }
            }

            // resolve SEL_QUERY_NAME, if name matches one of the legacy queries.
            if (!string.IsNullOrWhiteSpace(newRep.SEL_QUERY_NAME))
            {
                // The query name wins over any SEL_QUERY_ID carried in the imported data.
                newRep.SEL_QUERY_ID = dbContext.GetSelQueryId(newRep.SEL_QUERY_NAME);
            }

            // populate the object with all the report metadata (except LISTEN).
            var oldRepId = rep.Id;
            rep.PopulateWithReport(newRep);
            // The id of the matched or newly created row is restored after copying, so an imported
            // file can never redirect the write to another report id.
            rep.Id = oldRepId; // dont use id from deserialized version!

            // save report
            UpdateReport(dbContext, rep);


            // save report files
            if (lstFile != null)
            {
                // A missing layout is logged but does not fail the import; the metadata has
                // already been saved at this point.
                if (lstFile.Exists())
                {
                    var path = Path.Combine(_configurationManager.Settings.NotificationOptions.LLDir, lstFile.Name);
                    if (File.Exists(path))
                    {
                        BackupFile(path);
                    }

                    // The layout is always written to LLDir under the source file's name, as
                    // UTF-16 regardless of the source encoding read by Content().
                    File.WriteAllText(path, lstFile.Content(), Encoding.Unicode);
                }
                else
                {
                    s_log.Warn("Could not find report layout: " + lstFile.Name);
                }
            }

            s_log.Info($"Import of report {rep} complete.");
        }

        static REP_WITH_SC[] ExtractReportsFromXmlBase64(string base64Xml)
        {
            using (var ms = new MemoryStream(Convert.FromBase64String(base64Xml)))
            {
                return ExtractReportsFromStream(ms);
            }
        }

        static REP_WITH_SC[] ExtractReportsFromXmlFile(string path)
        {
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return ExtractReportsFromStream(fs);
            }
        }

        /// <summary>
        /// Every element named Liste below the root becomes one report; entries with an empty
        /// REP_DATEI are dropped. PreserveWhitespace keeps whitespace inside element values as
        /// written.
        /// </summary>
        static REP_WITH_SC[] ExtractReportsFromStream(Stream stream)
        {
            var doc = XDocument.Load(stream, LoadOptions.PreserveWhitespace);
            return doc.Root.Descendants("Liste").Select(x=>x.FromXElement<REP_WITH_SC>()).Where(x=>!string.IsNullOrEmpty(x.REP_DATEI)).ToArray();
        }

        /// <summary>
        /// Lets ImportReport read a layout either from disk (zip imports) or from the virtual
        /// template folder (default imports) through the same three members.
        /// </summary>
        public interface IFile
        {
            string Name { get; }
            string Content();
            bool Exists();
        }

        public class FileSystemFile : IFile
        {
            readonly string _path;

            public FileSystemFile(string path)
            {
                _path = path;
            }

            public string Name => Path.GetFileName(_path);

            public string Content()
            {
                return File.ReadAllText(_path);
            }
            public bool Exists()
            {
                return File.Exists(_path);
            }
        }

        public class VirtualFileWrapper : IFile
        {
            readonly ServiceStack.IO.IVirtualFile _virtualFile;

            public VirtualFileWrapper(ServiceStack.IO.IVirtualFile virtualFile)
            {
                _virtualFile = virtualFile;
            }

            public string Name => _virtualFile.Name;

            public string Content()
            {
                return _virtualFile.ReadAllText();
            }

            public bool Exists()
            {
                return _virtualFile.Exists();
            }
        }

        /// <summary>
        /// Files are grouped by name without extension, so "a.xml", "a.txt" and "a.lst" form group
        /// "a". The xml wins when present and may yield several reports; the txt is used only
        /// without an xml; groups with neither, such as a lone layout file, yield nothing. The
        /// result is lazy, so files are read while the caller iterates.
        /// </summary>
        static IEnumerable<REP_WITH_SC> ExtractReportMetaData(string tmpFolder)
        {
            var fileGroups = Directory.GetFiles(tmpFolder).GroupBy(x=>Path.GetFileNameWithoutExtension(x));
            foreach (var group in fileGroups)
            {
                // The extension comparison is case-sensitive, unlike the upload branching in
                // ImportReportFile.
                var metaDataFile = group.FirstOrDefault(x => Path.GetExtension(x) == REPORT_DEF_XML_EXT);
                if (metaDataFile != null)
                {
                    foreach (var r in ExtractReportsFromXmlFile(metaDataFile))
                    {
                        yield return r;
                    }
                }
                else
                {
                    metaDataFile = group.FirstOrDefault(x => Path.GetExtension(x) == REPORT_DEF_TXT_EXT);
                    if (metaDataFile != null)
                    {
                        var rep = new REP_WITH_SC();
                        rep.PopulateFromLegacyReport(File.ReadAllText(metaDataFile));
                        yield return rep;
                    }
                }
            }
        }

        /// <summary>
        /// Backups go into a ReportTemplates subfolder of the backup directory, created on first
        /// use. The name is prefixed with the local date and time (yyMMdd_HHmmss_), and
        /// GenerateUniquePath is applied so two backups within the same second do not collide.
        /// </summary>
        static string CreateBackupPath(string fileName)
        {
            var di = new DirectoryInfo(Path.Combine(PathHelper.CyvivanConnect_BackupDir, "ReportTemplates"));
            if (!di.Exists)
            {
                di.Create();
            }

            return PathHelper.GenerateUniquePath(Path.Combine(di.FullName, DateTime.Now.ToString("yyMMdd_HHmmss_") + fileName));
        }

        void ExportToZip(REP_WITH_SC repInfo, string path)
        {
            var files = PrepareExport(repInfo);

            ZipHelper.CreateZipFile(files, path);
        }

        /// <summary>
        /// Writes the txt and xml descriptions into the temp folder and returns their paths with
        /// the layout path in LLDir, in the order txt, layout, xml. The layout path is returned
        /// without checking that the file exists. The xml name joins the trimmed REP_DATEI and
        /// REP_FLABEL with a hyphen, e.g. "rech" and "Rechnung" give "rech-Rechnung" before
        /// ClearFileName and the .xml extension.
        /// </summary>
        List<string> PrepareExport(REP_WITH_SC repInfo)
        {
            var txtFileName = Path.Combine(PathHelper.CyvivanConnect_TempDir, repInfo.REP_DATEI + REPORT_DEF_TXT_EXT);
            var txt = repInfo.ToExportString();
            // The txt is written with Encoding.Default, the system's default encoding.
            File.WriteAllText(txtFileName, txt, Encoding.Default);

            var lstFileName = Path.Combine(_configurationManager.Settings.NotificationOptions.LLDir, repInfo.GetFileName());
            var meta = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("Listen", repInfo.ToXElement()));
            var xmlFileName = Path.Combine(PathHelper.CyvivanConnect_TempDir, PathHelper.ClearFileName(repInfo.REP_DATEI.SafeTrim()+"-"+repInfo.REP_FLABEL.SafeTrim(), "")+ REPORT_DEF_XML_EXT);
            using (var tw = new XmlTextWriter(xmlFileName, Encoding.UTF8))
            {
                tw.Formatting = System.Xml.Formatting.Indented;
                meta.Save(tw);
            }

            return new List<string>() { txtFileName, lstFileName, xmlFileName};
        }

        /// <summary>
        /// Zips the current export files into the backup folder, named after REP_DATEI, and returns
        /// the zip path.
        /// </summary>
        string BackupReport(REP_WITH_SC repsc)
        {
            var path = CreateBackupPath(repsc.REP_DATEI + ZIP_EXT);
            ExportToZip(repsc, path);
            return path;
        }

        /// <summary>
        /// Resolves both paths and checks the full path starts with the base folder plus one
        /// separator. Example: base "C:\LL" becomes "C:\LL\"; "C:\LL\..\x.lst" resolves to
        /// "C:\x.lst" and fails, and "C:\LLother\a" also fails because of the appended separator.
        /// The comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            var basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// File.Copy without overwrite is enough because CreateBackupPath already returns a unique
        /// path.
        /// </summary>
        static string BackupFile(string lstPath)
        {
            var path = CreateBackupPath(Path.GetFileName(lstPath));
            File.Copy(lstPath, path);
            return path;
        }
    }
}

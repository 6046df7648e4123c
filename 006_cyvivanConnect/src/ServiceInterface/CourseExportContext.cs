/*
 * Prepares and finishes one course export run against the database. The constructor picks SQL
 * template variables by ExportType, runs the CollectCourseIds template to save the selected course
 * ids into a temporary table, then points the CourseId variable at ExportCourseId. Callers fill
 * Courses. Commit writes those entries into ITEM_WEB_CHANGES, and optionally into
 * ITEM_WEB_CHANGES_SUB, in batches of 25 according to each entry's DbChangeAction. Dispose runs
 * DropCourseIds and then clears DbContext and StopWatch, so it must come after Commit, which uses
 * both.
 */
using ServiceStack;
using ServiceStack.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Holds the shared template variables, the connection and the collected course details for one
    /// export run.
    /// </summary>
    public class CourseExportContext
        : ICourseDetailsQueryContext
    {
        private static ServiceStack.Logging.ILog s_log = ServiceStack.Logging.LogManager.GetLogger(typeof(CourseExportContext));

        public IOrmLiteDbContext DbContext { get; private set; }
        public ISqlTemplateRepository SqlTemplates { get; private set; }
        /// <summary>
        /// Template variables that EvalSql expands into SQL. The constructor writes into this same
        /// dictionary, so a dictionary passed in by the caller is modified.
        /// </summary>
        public Dictionary<string, object> Variables { get; private set; }
        public Dictionary<string, object> Parameters { get; private set; }

        /// <summary>
        /// Commit reads only the values of this dictionary, so the string keys play no part in what
        /// is written.
        /// </summary>
        public Dictionary<string, CourseDetails> Courses { get; private set; }

        public StopWatchContext StopWatch { get; private set; }

        /// <summary>
        /// This value is placed directly into the SQL text built in SetWebChanges, and is also
        /// stored as the ExportTarget template variable.
        /// </summary>
        public int ExportTargetId { get; private set; }

        public ExportType ExportType { get; private set; }

        public bool ExplainStatus { get; set; }

        public bool OnlyCoreData { get; set; }

        public ICourseStatusProcessingOptions StatusProcessingOptions { get; set; }

        /// <summary>Language of exported texts (the Privoria attendance export reads English tables for "en").</summary>
        public string Language { get; set; }

        /// <summary>Contact data that confirmations are delivered by (Privoria course confirmations).</summary>
        public ContactEntryType ContactMedium { get; set; }

        /// <summary>
        /// Every statement here runs in the constructor, so a failing template or query makes
        /// construction throw and leaves no context to dispose.
        /// </summary>
        public CourseExportContext(
			IOrmLiteDbContext dbContext,
			ISqlTemplateRepository sqlTemplates,
			Dictionary<string, object> variables = null,
			Dictionary<string, object> parameters = null, ExportType exportType = ExportType.Full,
			int exportTargetId = 0)
        {
            this.DbContext = dbContext;
            this.SqlTemplates = sqlTemplates;
            // Without caller variables, the "Variables" group of the template repository is
            // loaded.
            this.Variables = variables ?? sqlTemplates.GetVariables("Variables");
            this.Parameters = parameters ?? new Dictionary<string, object>();
            ExportTargetId = exportTargetId;
            StopWatch = new StopWatchContext("CourseExportQuery");
            Courses = new Dictionary<string, CourseDetails>();
            ExportType = exportType;
            // diff export is applied when in tracking mode.
            var diffExportCourseIdQueryStatement = this.SqlTemplates.GetQuery("Export_v2", "DiffExportCourseId")
                .Statement;
            var fullExportCourseIdQueryStatement = this.SqlTemplates.GetQuery("Export_v2", "FullExportCourseId")
                .Statement;
            // The diff statement selects courses for a diff export. Full, Status and
            // SpecializedUpdateNotUpdatedCourses all use the full-export statement. Both
            // statements are also stored under their own names below.
            switch (ExportType)
            {
                case ExportType.Diff:
                    this.Variables["CourseId"] = diffExportCourseIdQueryStatement;
                    this.Variables["IsDiffExport"] = true;
                    break;
                case ExportType.Full:
                case ExportType.Status:
                case ExportType.SpecializedUpdateNotUpdatedCourses:
                    this.Variables["CourseId"] = fullExportCourseIdQueryStatement;
                    this.Variables["IsDiffExport"] = false;
                    break;
                default:
                    // Any other ExportType is rejected before the temporary table is filled, so
                    // nothing needs to be dropped.
                    throw new System.NotSupportedException("Course export context does not support ExportType {0}!".Fmt(ExportType));
            }
            // The Dictionary indexer throws KeyNotFoundException when no CourseIdWhere variable is
            // present.
            this.Variables["CourseIdWhereRaw"] = this.Variables["CourseIdWhere"];
            this.Variables["DiffExportCourseId"] = diffExportCourseIdQueryStatement;
            this.Variables["FullExportCourseId"] = fullExportCourseIdQueryStatement;
            this.Variables["ExportTarget"] = exportTargetId;
            this.Variables["SubModuleQuery"] = "0"; // is not used in Export_v2 queries!
            // Stored as the strings "1" and "0" rather than as a bool, unlike IsDiffExport.
            this.Variables["IsPrivoria5"] = (dbContext.State.IsPrivoriaV5() ? "1" : "0");
            var computedModulesDataQueryStatement = SqlTemplates.GetQuery("Export_v2", "ComputeCourseModules").Statement;
            this.Variables["ComputeCourseModules"] = computedModulesDataQueryStatement;
            // When the ComputeCourseModules template is blank, HasComputedModules is false.
            this.Variables["HasComputedModules"] = !string.IsNullOrWhiteSpace(computedModulesDataQueryStatement);
            // This indexer also throws when the key is absent. The ?. only covers a null value.
            var subModuleDataQueryStatement = this.Variables["SubModuleData"]?.ToString();
            // if there are no submodules there is no data to be transferred and SubModuleData parameter should be dropped.
            var courseDetailsQuery = SqlTemplates.GetQuery("CourseDetails", "CourseDetails", SqlCommandType.Query).Statement;
            // Sub-module data is used only when three things hold: the CourseDetails query is not
            // blank, it mentions SubModuleData in any letter case, and the SubModuleData variable
            // is non-empty after trimming. For example, a query containing "submoduledata" with a
            // variable of "  " gives false.
            this._useSubModuleData = !string.IsNullOrWhiteSpace(courseDetailsQuery)
                && courseDetailsQuery.ToLower().Contains("SubModuleData".ToLower())
                && !subModuleDataQueryStatement.IsNullOrEmptyAfterTrim();
            this.Variables["HasSubModuleData"] = this._useSubModuleData;
            SqlCommand queryCommand = SqlTemplates.GetQuery("Export_v2", "CollectCourseIds", SqlCommandType.Query);
            string sql = EvalSql(queryCommand.Statement);
            // The affected-row count returned here is only logged.
            int recordsSavedCount = DbContext.Connection.ExecuteNonQuery(sql);
            s_log.DebugFormat("{0} course id records saved to temporary table.", recordsSavedCount);
            // This is swapped only after the ids are collected. Later expansions of CourseId
            // therefore give the ExportCourseId statement instead of the diff or full selection
            // used above.
            this.Variables["CourseId"] = SqlTemplates.GetQuery("Export_v2", "ExportCourseId").Statement;
            StopWatch.Measure("Prescript", true);
        }

        /// <summary>
        /// Expands in two passes: placeholder substitution by Eval, then velocity evaluation of
        /// that result. Commit's FullCourse statement goes through Eval alone.
        /// </summary>
        private string EvalSql(string sql)
        {
            var res = this.Variables.Eval(sql);
            return this.Variables.EvalVelocity(res);
        }

        /// <summary>
        /// Cleanup of the temporary table.
        /// </summary>
        public void Dispose()
        {
            try {
                // Resets IsDiffExport from ExportType before the drop template is expanded, so it
                // matches the export type even if the variable was changed since construction.
                if(this.ExportType == ExportType.Diff) {
                    this.Variables["IsDiffExport"] = true;
                } else {
                    this.Variables["IsDiffExport"] = false;
                }
                SqlCommand queryCommand = SqlTemplates.GetQuery("Export_v2", "DropCourseIds", SqlCommandType.Query);
                // A missing or empty DropCourseIds template skips the drop.
                if(queryCommand != null && !queryCommand.Statement.IsNullOrEmpty()) {
                    string sql = EvalSql(queryCommand.Statement);
                    DbContext.Connection.ExecuteNonQuery(sql);
                }
            } catch(Exception ex) {
                // A failed drop is only logged as a warning and is not rethrown.
                s_log.Warn("Could not drop temporary table with course ids.", ex);
            } finally {
                // Runs whether or not the drop succeeded, so the context cannot issue SQL after
                // Dispose.
                this.DbContext = null;
            }
            StopWatch.Measure("Postscript-Drop temp table", true);
            this.StopWatch?.Dispose();
            this.StopWatch = null;
        }

        /// <summary>
        /// Sorts the entries by DbChangeAction into separate insert, update and delete batches
        /// against ITEM_WEB_CHANGES, each run with a chunk size of BATCH_SIZE. For example, 30
        /// inserts go to ExecuteBatch with a chunk size of 25. Entries with any other action are
        /// not written.
        /// </summary>
        private void SetWebChanges(IOrmLiteDbContext dbContext, IEnumerable<CourseDetails> courseInfos)
        {
            if(courseInfos.IsNullOrEmpty())
                return;
            // insert rows to ITEM_WEB_CHANGES
            {
                var insertBatch = dbContext.CreateSqlBatch<CourseDetails>();
                // The insert text depends on the database. Oracle uses INSERT ALL with :name
                // parameters, ended by a select from DUAL. SQL Server 2005 uses separate
                // statements joined by ";", since multi-row VALUES lists are unavailable there.
                // Other databases use one insert with a VALUES list joined by commas.
                if(dbContext.IsOracle())
                {
                    insertBatch
                        .WithPreSql("insert ALL\r\n")
                        .WithMainSql($"into ITEM_WEB_CHANGES(SID,TABLENAME,WEB_ACTION,DATUM,DELETED,EXPORTTARGET,HASHCODE) VALUES (:sid, 'CourseDetails', 0, SYSDATE, 0, {ExportTargetId}, :hash)", System.Environment.NewLine)
                        .WithPostSql("select 1 from DUAL;\r\n");
                }
                else if(dbContext.IsSqlServer2005)
                    insertBatch
                        .WithPreSql(string.Empty)
                        .WithMainSql($"insert into ITEM_WEB_CHANGES(SID,TABLENAME,WEB_ACTION,DATUM,DELETED,EXPORTTARGET,HASHCODE) VALUES (@sid,'CourseDetails',0,getdate(),0,{ExportTargetId},@hash)", ";" + System.Environment.NewLine)
                        .WithPostSql(string.Empty);
                else
                    insertBatch
                        .WithPreSql($"insert into ITEM_WEB_CHANGES(SID,TABLENAME,WEB_ACTION,DATUM,DELETED,EXPORTTARGET,HASHCODE) VALUES \r\n")
                        .WithMainSql($"(@sid,'CourseDetails',0,getdate(),0,"+ ExportTargetId+",@hash)", "," + System.Environment.NewLine)
                        .WithPostSql(string.Empty);
                // Each row stores the course's local id as SID and its HashCode, with WEB_ACTION
                // 0, DELETED 0 and the current database time.
                insertBatch
                    .WithParams((courseInfo, paramsMap) => {
                        paramsMap["sid"] = courseInfo.GetLocalId();
                        paramsMap["hash"] = courseInfo.HashCode;
                    })
                    .ExecuteBatch(courseInfos.Where(x => x.DbChangeAction == DbChangeAction.insert), BATCH_SIZE);
            }
            // update rows to ITEM_WEB_CHANGES
            {
                // Updates match on export target, SID and table name, and reset WEB_ACTION and
                // DELETED to 0 while refreshing DATUM and HASHCODE.
                var updateBatch = dbContext.CreateSqlBatch<CourseDetails>();
                if(dbContext.IsOracle())
                    updateBatch.WithMainSql($"update ITEM_WEB_CHANGES set DATUM=SYSDATE, WEB_ACTION=0, DELETED=0, HASHCODE=:hash where EXPORTTARGET={ExportTargetId} and SID=:sid and TABLENAME='CourseDetails';\r\n");
                else
                    updateBatch.WithMainSql($"update ITEM_WEB_CHANGES set DATUM=GETDATE(), WEB_ACTION=0, DELETED=0, HASHCODE=@hash where EXPORTTARGET={ExportTargetId} and SID=@sid and TABLENAME='CourseDetails';\r\n");
                updateBatch
                    .WithParams((courseInfo, paramsMap) => {
                        paramsMap["sid"] = courseInfo.GetLocalId();
                        paramsMap["hash"] = courseInfo.HashCode;
                    })
                    .ExecuteBatch(courseInfos.Where(x => x.DbChangeAction == DbChangeAction.update), BATCH_SIZE);
            }
            // delete rows in  ITEM_WEB_CHANGES
            {
                // Deletes are built as one IN list of sid parameters for each batch.
                var deleteBatch = dbContext.CreateSqlBatch<CourseDetails>()
                    .WithPreSql($"delete from ITEM_WEB_CHANGES where EXPORTTARGET={ExportTargetId} and TABLENAME = 'CourseDetails' and SID in (")
                    .WithMainSql("@sid", ",")
                    .WithPostSql(");");
                deleteBatch.WithParams((courseInfo, paramsMap) => paramsMap["sid"] = courseInfo.GetLocalId());
                deleteBatch.ExecuteBatch(courseInfos.Where(x => x.DbChangeAction == DbChangeAction.delete), BATCH_SIZE);
            }
            if(this._useSubModuleData)
            {
                // For Diff and Status, sub-module rows of updated and deleted main modules are
                // removed first, so the insert below does not add to stale rows.
                if(this.ExportType != ExportType.Full) // in UpdateAll export ITEM_WEB_CHANGES_SUB is cleaned already
                {
                    var deleteSubmodulesBatch = dbContext.CreateSqlBatch<CourseDetails>()
                        .WithPreSql($"delete from ITEM_WEB_CHANGES_SUB where EXPORTTARGET = {ExportTargetId} and TABLENAME = 'CourseDetails' and MAINMODULE_ID in (")
                        .WithMainSql("@mid", ", ")
                        .WithPostSql(");");
                    deleteSubmodulesBatch.WithParams((courseInfo, paramsMap) => paramsMap["mid"] = courseInfo.GetLocalId());
                    deleteSubmodulesBatch.ExecuteBatch(courseInfos.Where(x => x.DbChangeAction.IsIn(DbChangeAction.update, DbChangeAction.delete)), BATCH_SIZE);
                }
                // insert submodules rows in ITEM_WEB_CHANGES_SUB
                var insertSubmodulesBatch = dbContext.CreateSqlBatch<CourseDetails>()
                    .WithMainSql($"insert into ITEM_WEB_CHANGES_SUB(EXPORTTARGET, TABLENAME, MAINMODULE_ID, SUBMODULE_ID, SUBMODULE_COURSE_ID) " +
                        $"VALUES ({ExportTargetId}, 'CourseDetails', @mid, @subid, @subcid);", System.Environment.NewLine);

                // The batch items here are the flattened sub-module course entries, not the main
                // courses. The main module id therefore comes from each entry's MainModuleId.
                insertSubmodulesBatch.WithParams((courseInfo, paramsMap) =>
                {
                    paramsMap["mid"] = courseInfo.MainModuleId.LocalId;
                    paramsMap["subid"] = courseInfo.SubModuleId;
                    paramsMap["subcid"] = courseInfo.CourseId;
                });
                // Takes inserted and updated courses that have sub-modules and flattens every
                // course of every sub-module. Safe() turns a null course list into an empty one.
                var insertSubmodulesSource = courseInfos
                    .Where(x => x.DbChangeAction.IsIn(DbChangeAction.insert, DbChangeAction.update) && !x.SubModules.IsNullOrEmpty())
                    .SelectMany(c => c.SubModules.SelectMany(m => m.Courses.Safe()));
                insertSubmodulesBatch.ExecuteBatch(insertSubmodulesSource, BATCH_SIZE);
            }
        }

        /// <summary>
        /// Full first runs the FullCourse template and then writes web changes. Diff and Status
        /// only write web changes. SpecializedUpdateNotUpdatedCourses writes nothing. Other types
        /// cannot reach this point because the constructor rejects them.
        /// </summary>
        public void Commit()
        {
            try {
                switch(ExportType) {
                    case ExportType.Full:
                        {
                            SqlCommand queryCommand = SqlTemplates.GetQuery("Export_v2", "FullCourse", SqlCommandType.Query);
                            string sql = Variables.Eval(queryCommand.Statement);
                            DbContext.Connection.ExecuteNonQuery(sql);
                            // An empty Courses dictionary skips SetWebChanges entirely.
                            if(!Courses.IsNullOrEmpty()) {
                                SetWebChanges(DbContext, Courses.Values);
                            }
                            break;
                        }
                    case ExportType.Diff:
                        {
                            if(!Courses.IsNullOrEmpty()) {
                                SetWebChanges(DbContext, Courses.Values);
                            }
                            break;
                        }
                    case ExportType.Status: {
                            if(!Courses.IsNullOrEmpty()) {
                                SetWebChanges(DbContext, Courses.Values);
                            }
                            break;
                        }
                    case ExportType.SpecializedUpdateNotUpdatedCourses:
                        break;
                }
            } catch(Exception ex) {
                // Errors are logged and swallowed, so the caller cannot tell from this call
                // whether anything was saved.
                s_log.Warn("Could not save exported course data to ITEM_WEB_CHANGES table.", ex);
            } finally {
                StopWatch.Measure("Postscript -  Save ids to ITEM_WEB_CHANGES.", true);
            }
        }
        
        /// <summary>
        /// Chunk size passed to every ExecuteBatch call in SetWebChanges.
        /// </summary>
        const int BATCH_SIZE = 25;
        /// <summary>
        /// Fixed once in the constructor. Both the sub-module table writes and the HasSubModuleData
        /// variable depend on it.
        /// </summary>
        private readonly bool _useSubModuleData;
    }

    /// <summary>
    /// Row shape of the ITEM_WEB_CHANGES table. SetWebChanges writes through raw SQL and never sets
    /// Id, WEB_STATE or VERSION.
    /// </summary>
    public class ITEM_WEB_CHANGES : IHasId<long>
    {
        public long Id { get; set; }
        public string SID { get; set; }
        public string TABLENAME { get; set; }
        public byte WEB_ACTION { get; set; }
        public byte WEB_STATE { get; set; }
        public DateTime DATUM { get; set; }
        public bool DELETED { get; set; }
        public int EXPORTTARGET { get; set; }
        public byte[] VERSION { get; set; }
        public int HASHCODE { get; set; }
    }
}

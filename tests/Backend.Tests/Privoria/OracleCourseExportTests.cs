using System;
using System.Collections.Generic;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ServiceStack.OrmLite;
using Xunit;

namespace Backend.Tests.Privoria
{
    /// <summary>
    /// The Oracle path of the course export on Privoria: CourseExportContext records the exported courses in
    /// ITEM_WEB_CHANGES with Oracle's INSERT ALL.
    /// </summary>
    public class OracleCourseExportTests : IDisposable
    {
        private readonly PrivoriaHost _host = new PrivoriaHost("privoria_course_export");

        /// <summary>The shipped templates, with the Export_v2 queries that Privoria does not ship yet given by the test.</summary>
        private sealed class ExportTemplates : ISqlTemplateRepository
        {
            private readonly ISqlTemplateRepository _shipped;
            private readonly Dictionary<string, string> _export = new Dictionary<string, string>
            {
                ["DiffExportCourseId"] = "select k.NR from KURSE k where @CourseIdWhere",
                ["ComputeCourseModules"] = "",
                ["CollectCourseIds"] = "delete from ITEM_TEMP_EXPORT",
                ["ExportCourseId"] = "select CourseId from ITEM_TEMP_EXPORT",
                ["DropCourseIds"] = "",
            };

            public ExportTemplates(ISqlTemplateRepository shipped) => _shipped = shipped;
            public event EventHandler SqlTemplatesLoaded { add => _shipped.SqlTemplatesLoaded += value; remove => _shipped.SqlTemplatesLoaded -= value; }
            public TargetSystemEnum TargetSystem => _shipped.TargetSystem;
            public DbTypeEnum SqlDialect => _shipped.SqlDialect;
            public void Reset() => _shipped.Reset();
            public Dictionary<string, object> GetVariables(string statementGroup = "Variables") => _shipped.GetVariables(statementGroup);
            public List<SqlCommand> GetAllQueries(string statementGroup, Func<SqlCommand, bool> predicate = null) => _shipped.GetAllQueries(statementGroup, predicate);
            public SqlCommand GetQuery(string statementGroup, string statementName, SqlCommandType queryType = SqlCommandType.Query) =>
                statementGroup == "Export_v2" && _export.TryGetValue(statementName, out var sql)
                    ? new SqlCommand { Group = statementGroup, Name = statementName, Statement = sql }
                    : _shipped.GetQuery(statementGroup, statementName, queryType);
            public void SetCommand(SqlCommand sqlCommand, DbChangeAction dbChangeAction = DbChangeAction.update) => _shipped.SetCommand(sqlCommand, dbChangeAction);
            public void DeleteCustomizedQuery(string statementGroup, string statementName, SqlCommandType queryType = SqlCommandType.Query) =>
                _shipped.DeleteCustomizedQuery(statementGroup, statementName, queryType);
        }

        [Fact]
        public void ExportRecordsTheNewCoursesThroughInsertAll()
        {
            var db = _host.CreateDbContext();
            var templates = new ExportTemplates(_host.ConfigurationManager.SqlTemplates);
            var variables = templates.GetVariables();
            variables["SubModuleData"] = "";

            using (var ctx = new CourseExportContext(db, templates, variables, exportType: ExportType.Diff, exportTargetId: 7))
            {
                ctx.Courses["K1"] = new CourseDetails { CourseId = "K1", HashCode = 11, DbChangeAction = DbChangeAction.insert };
                ctx.Courses["K2"] = new CourseDetails { CourseId = "K2", HashCode = 22, DbChangeAction = DbChangeAction.insert };
                ctx.Commit();
            }

            Assert.Equal(new[] { "K1 CourseDetails 11", "K2 CourseDetails 22" }, db.Connection.SqlList<string>(
                "select SID || ' ' || TABLENAME || ' ' || HASHCODE from ITEM_WEB_CHANGES where EXPORTTARGET = 7 order by SID"));
        }

        public void Dispose() => _host.Dispose();
    }
}

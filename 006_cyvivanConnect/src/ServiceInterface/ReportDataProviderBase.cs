/*
 * Report data comes from three paths: mail-context filters, request filters or the lecturer where
 * clause supplied by the subclass. Each path builds a WhereClauseInfo, passes it to CollectData,
 * which hands it to the data provider, and wraps the resulting DataSet in CreateReportData.
 * CreateReportData adds the standard variables first and then calls the subclass's
 * PostProcessReportResult, so that hook already sees them. GetDataFromMailContext skips the
 * database and uses the context itself as the data source. Subclasses supply the database-specific
 * parts: fallback filters, the course filter and the lecturer clause.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using cyvivan.Connect.ServiceModel;
using ServiceStack;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Report data from the database: the plug-in's data provider runs the report's SQL with a
    /// where clause built from the request filters, the mail context or the lecturer; the plug-ins
    /// supply the database-specific parts of that where clause.
    /// </summary>
    public abstract class ReportDataProviderBase : IReportDataProvider
    {
        /// <summary>
        /// Set once by the constructor and shared by every call; the configuration manager is read
        /// only for the institution name, where a null one is tolerated.
        /// </summary>
        protected readonly IConfigurationManager _configurationManager;
        protected readonly ISqlDialectHelper _sqlDialectHelper;
        protected readonly IDataProvider _dataProvider;

        protected ReportDataProviderBase(IConfigurationManager configurationManager, ISqlDialectHelper sqlDialectHelper, IDataProvider dataProvider)
        {
            _configurationManager = configurationManager;
            _sqlDialectHelper = sqlDialectHelper;
            _dataProvider = dataProvider;
        }

        /// <summary>
        /// Called last in CreateReportData, after the standard variables have been added, so it can
        /// read or change them.
        /// </summary>
        protected abstract void PostProcessReportResult(InternalReport report, ReportData result);

        /// <summary>
        /// Adds a request filter that the report does not define; false if the plug-in knows none.
        /// </summary>
        protected abstract bool AddFallbackFilterGeneral(WhereClauseSqlBuilder whereClauseBuilder, ReportFilter filter);

        /// <summary>
        /// Used only when a DynamicMailContext carries a course.
        /// </summary>
        protected abstract void AddFallbackCourseIdFilter(WhereClauseSqlBuilder whereClauseBuilder, string courseId);

        /// <summary>
        /// Receives the local part of the account's GlobalId, not the full id.
        /// </summary>
        protected abstract WhereClauseInfo PrepareWhereClauseLecturer(InternalReport report, string courseId, string lecturerId);

        protected WhereClauseSqlBuilder CreateWhereBuilder()
        {
            return _dataProvider.CreateWhereClauseBuilder();
        }

        /// <summary>
        /// Virtual so a subclass can change how the DataSet is gathered while the where clause
        /// stays the same.
        /// </summary>
        protected virtual DataSet CollectData(IOrmLiteDbContext dbContext, InternalReport report, WhereClauseInfo whereClauseInfo)
        {
            return _dataProvider.CollectDataSet(dbContext, report, whereClauseInfo);
        }

        /// <summary>
        /// Filters from the context's dynamic report data (by filter id) and its course; a context
        /// that gives neither is not supported.
        /// </summary>
        protected virtual WhereClauseInfo PrepareWhereClauseDataContext(InternalReport report, IMailContext dataContext)
        {
            var builder = CreateWhereBuilder();
            var filtered = false;
            // The non-short-circuit |= tries every entry; filtered becomes true as soon as any one
            // entry matches a report filter.
            if (dataContext is IHasDynamicReportData dynamicData)
            {
                foreach (var entry in dynamicData.DynamicReportData.Safe())
                    filtered |= builder.TryAddMatchingFilterById(report, entry.Key, entry.Value);
            }

            // The course filter is added even when dynamic entries already matched, so both
            // conditions apply together.
            if (dataContext is DynamicMailContext dynamicMailContext && dynamicMailContext.Course != null)
            {
                AddFallbackCourseIdFilter(builder, dynamicMailContext.Course.CourseId);
                filtered = true;
            }

            // Reached when nothing matched and there is no course, including a null context, whose
            // type name then prints as empty.
            if (!filtered)
                throw new NotSupportedException($"Report '{report.Name}' cannot be filtered by a mail context of type {dataContext?.GetType().Name}.");

            return builder.Build();
        }

        public ReportData GetDataFromDb(IOrmLiteDbContext dbContext, InternalReport report, IMailContext ctx)
        {
            return CreateReportData(report, CollectData(dbContext, report, PrepareWhereClauseDataContext(report, ctx)));
        }

        /// <summary>
        /// Each filter must be one the report defines (by id, else by name) or one the plug-in
        /// adds as a fallback.
        /// </summary>
        public ReportData GetDataFromDb(IOrmLiteDbContext dbContext, InternalReport report, IEnumerable<ReportFilter> filters, string additionalWhereClauseExpr = null, UserAccountRole role = UserAccountRole.None, string userAccountId = null)
        {
            var builder = CreateWhereBuilder();
            foreach (var filter in filters.Safe())
            {
                // The id match wins; the name lookup is only the second try.
                var definition = report.TryFindMatchingFilterById(filter.Id) ?? report.TryFindMatchingFilter(filter.Name, false);
                if (definition != null)
                {
                    // An unspecified operator falls back to the definition's default operator, and
                    // a null value falls back to its default value. For example, a filter with a
                    // known id and only Value "5" gets the default operator applied to "5".
                    var op = filter.Operator != ReportFilterOperator.unspecified ? filter.Operator : definition.DefaultOperator;
                    builder.AddFilter(definition, filter.Value ?? definition.DefaultValue, op);
                }
                else if (!AddFallbackFilterGeneral(builder, filter))
                {
                    // The message names the filter by Name, or by Id when Name is null.
                    throw new ArgumentException($"Unknown filter criterion '{filter.Name ?? filter.Id}' for report '{report.Id}'.");
                }
            }

            // A whitespace-only expression is ignored; otherwise it is appended with a leading "
            // and ", so it must be a bare condition.
            if (!string.IsNullOrWhiteSpace(additionalWhereClauseExpr))
                builder.AddSql(new ReportFilter { Name = "Zusatzbedingung", Operator = ReportFilterOperator.unspecified, Value = additionalWhereClauseExpr }, " and " + additionalWhereClauseExpr);

            return CreateReportData(report, CollectData(dbContext, report, builder.Build()));
        }

        public ReportData GetDataForLecturerFromDb(IOrmLiteDbContext dbContext, InternalReport report, string courseId, GlobalId userAccountId)
        {
            // Only the local part of the user account id reaches the subclass.
            return CreateReportData(report, CollectData(dbContext, report, PrepareWhereClauseLecturer(report, courseId, userAccountId.LocalId)));
        }

        /// <summary>
        /// The mail context itself is the data source; its dynamic report data become variables.
        /// </summary>
        public ReportData GetDataFromMailContext(InternalReport report, IMailContext ctx)
        {
            // No database access happens here; the standard variables come first and the context's
            // entries follow.
            var result = CreateReportData(report, ctx);
            if (ctx is IHasDynamicReportData dynamicData)
            {
                foreach (var entry in dynamicData.DynamicReportData.Safe())
                    result.ReportVariables.Add(new KeyValuePair<string, string>(entry.Key, entry.Value?.ToString()));
            }
            return result;
        }

        public void PrepareReportVariables(ReportData reportData, string reportName)
        {
            reportData.ReportVariables.Add(new KeyValuePair<string, string>("Berichtsname", reportName));
            // Local time in the current culture's short date format.
            reportData.ReportVariables.Add(new KeyValuePair<string, string>("Datum", DateTime.Now.ToShortDateString()));
            reportData.ReportVariables.Add(new KeyValuePair<string, string>("Einrichtung", _configurationManager?.Institution?.Name));
        }

        private ReportData CreateReportData(InternalReport report, object dataSource)
        {
            var result = new ReportData { DataSource = dataSource };
            // Variables must exist before PostProcessReportResult runs.
            PrepareReportVariables(result, report.Name);
            PostProcessReportResult(report, result);
            return result;
        }
    }
}

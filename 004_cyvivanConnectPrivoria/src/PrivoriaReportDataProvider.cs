/*
 * Builds course and lecturer restrictions for report SQL where clauses, falling back to the
 * KURSE.NR column when a report lacks a matching filter. The base class calls these hooks: the
 * general fallback handles the course-id filter name, and the lecturer clause prefers a report
 * filter named for the lecturer before adding an exists check against DOZ_KURS.
 */
using ServiceStack;
using ServiceStack.Text;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using System.Linq;

namespace cyvivan.Connect.Privoria
{
	public class PrivoriaReportDataProvider : ReportDataProviderBase
	{

		const string FILTER_COL_COURSE_ID = "KURS_ID";
		const string FILTER_COL_LECTURER_ID = "DOZENT_ID";

		public PrivoriaReportDataProvider(IConfigurationManager configurationManager, ISqlDialectHelper sqlDialectHelper, IDataProvider dataProvider)
			: base(configurationManager, sqlDialectHelper, dataProvider)
		{
		}

		/// <summary>
		/// Intentionally empty, so results are left as the base produced them.
		/// </summary>
		protected override void PostProcessReportResult(InternalReport report, ReportData result)
		{ }

		/// <summary>
		/// The name match ignores case; returning false leaves any other filter unhandled by this
		/// override.
		/// </summary>
		protected override bool AddFallbackFilterGeneral(WhereClauseSqlBuilder whereClauseBuilder, ReportFilter filter)
		{

			if (FILTER_COL_COURSE_ID.EqualsIgnoreCase(filter.Name))
			{
				whereClauseBuilder.AddFilter(filter, "KURSE.NR");
				return true;
			}
			return false;
		}

		protected override void AddFallbackCourseIdFilter(WhereClauseSqlBuilder whereClauseBuilder, string courseId)
		{
			whereClauseBuilder.AddSql(new ReportFilter { Name = "Kurs-Nr.", Operator = ReportFilterOperator.equals, Value = courseId }, " and KURSE.NR = " + _sqlDialectHelper.ParamPrefix + "0", courseId);
		}

		protected override WhereClauseInfo PrepareWhereClauseLecturer(InternalReport report, string courseId, string lecturerId)
		{
			var whereClauseBuilder = CreateWhereBuilder();

			// lecturer
			if (!whereClauseBuilder.TryAddMatchingFilterByName(report, FILTER_COL_LECTURER_ID, lecturerId, ReportFilterOperator.equals, false))
			{
				// Column choice: the lecturer-typed filter's field, else the course-id filter's
				// field, else KURSE.NR.
				var columnNameForLecturerFilter = StringHelper.WithDefault(report.TryFindMatchingFilterByType(ReportFilterDataType.lecturer)?.FieldName, () => StringHelper.WithDefault(report.TryFindMatchingFilter(FILTER_COL_COURSE_ID, true)?.FieldName, "KURSE.NR"));
				// The column name is escaped into the SQL text, while the lecturer id is converted
				// with ToInt and bound as the parameter.
				whereClauseBuilder.AddSql(new ReportFilter { Name = "D2K-Check", Operator = ReportFilterOperator.equals, Value = "" }, " and exists (select 1 from DOZ_KURS d2k where d2k.KURS = " + this._sqlDialectHelper.Escape(columnNameForLecturerFilter, report.UseSqlTranslator) + " and d2k.DOZENT=" + _sqlDialectHelper.ParamPrefix + "0 )", lecturerId.ToInt());
			}

			// course  
			if (!string.IsNullOrEmpty(courseId) && !whereClauseBuilder.TryAddMatchingFilterByName(report, FILTER_COL_COURSE_ID, courseId, ReportFilterOperator.equals, false))
			{
				whereClauseBuilder.AddSql(new ReportFilter { Name = "Kurs-Nr.", Operator = ReportFilterOperator.equals, Value = courseId }, " and KURSE.NR = " + _sqlDialectHelper.ParamPrefix + "0", courseId);
			}

			return whereClauseBuilder.Build();
		}
	}
}

/*
 * Holds the shared state for a course-details query: the database context, SQL templates, a
 * variable set for template text, the id parameters, and a Courses dictionary for callers to fill.
 * The constructor turns the course ids into parameters, then loads the "Variables" template set
 * and overrides its course-id selection entries. Dispose releases the stopwatch, and Commit does
 * nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
	public class GetCourseDetailsQueryContext : ICourseDetailsQueryContext, IQueryContext, IDisposable
	{
		public StopWatchContext StopWatch { get; private set; }
		public IOrmLiteDbContext DbContext { get; private set; }
		public ISqlTemplateRepository SqlTemplates { get; private set; }
		public Dictionary<string, object> Variables { get; private set; }
		public Dictionary<string, object> Parameters { get; private set; }
		public Dictionary<string, CourseDetails> Courses { get; private set; }
		public ExportType ExportType { get; private set; }
		public bool ExplainStatus { get; private set; }
		public bool OnlyCoreData { get; set; }
		public ICourseStatusProcessingOptions StatusProcessingOptions { get; set; }

		public GetCourseDetailsQueryContext(IOrmLiteDbContext dbContext, ISqlTemplateRepository sqlTemplates,
			IEnumerable<string> courseIdList, bool explainStatus, bool onlyCoreData = false)
		{
			StopWatch = new StopWatchContext("CourseDetailsQuery");
			DbContext = dbContext;
			SqlTemplates = sqlTemplates;

			Courses = new Dictionary<string, CourseDetails>();

			// The returned parameter dictionary also carries the SQL fragment used below for the
			// id variables.
			var courseIdParamDic = dbContext.GetCourseIdsParameterDic(courseIdList, false);

			// Get a composite dictionary with variables defined in sql 
			// and variables used in the current context.
			Variables = sqlTemplates.GetVariables("Variables");
			// CourseId and IDs both receive the same fragment, so templates can use either name.
			Variables["CourseId"] = courseIdParamDic.SqlFragment;
			Variables["IDs"] = courseIdParamDic.SqlFragment;
			// This copy must come before the next line overwrites CourseIdWhere. Both keys must
			// exist in the template variables, or the indexer throws KeyNotFoundException.
			Variables["CourseIdWhereRaw"] = Variables["CourseIdWhere"]; // store original selection expression
			Variables["CourseIdWhere"] = Variables["CourseIdWhereId"];
			Variables["SubModuleQuery"] = "0";
			// Stored as the text "1" or "0" so it can be placed straight into SQL.
			Variables["IsPrivoria5"] = dbContext.State.IsPrivoriaV5() ? "1" : "0";

			Parameters = courseIdParamDic;
			ExportType = ExportType.None;
			ExplainStatus = explainStatus;
			OnlyCoreData = onlyCoreData;

			StopWatch.Measure("Prepare query context.");
		}

		public void Commit()
		{
		}

		public void Dispose()
		{
			// The null check and reset make a second Dispose call do nothing.
			if (StopWatch != null)
			{
				StopWatch.Dispose();
				StopWatch = null;
			}
		}
	}
}

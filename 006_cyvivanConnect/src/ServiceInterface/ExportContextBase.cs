using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
	/// <summary>
	/// Export of one kind of record over the SQL templates of one folder, as
	/// <see cref="CourseExportContext" /> does for courses: the folder's variables plus ExportTarget,
	/// IsDiffExport and TableName (the record type, the TABLENAME of its ITEM_WEB_CHANGES rows), and
	/// the export filter variable chosen by the export type; the folder's Diff or Full script
	/// records the exported state on <see cref="Commit" />.
	/// </summary>
	public abstract class ExportContextBase : IQueryContext
	{
		public IOrmLiteDbContext DbContext { get; private set; }
		public ISqlTemplateRepository SqlTemplates { get; }
		public Dictionary<string, object> Variables { get; }
		public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();
		public StopWatchContext StopWatch { get; private set; }
		public int ExportTargetId { get; }
		public ExportType ExportType { get; }

		private readonly string _folder;
		private readonly string _postDiffScript;
		private readonly string _postFullScript;

		protected ExportContextBase(IOrmLiteDbContext dbContext, ISqlTemplateRepository sqlTemplates, int exportTargetId, ExportType type,
			string tableName, string folder, string postDiffScript, string postFullScript,
			string filterVariable, string diffFilterVariable, string fullFilterVariable)
		{
			DbContext = dbContext;
			SqlTemplates = sqlTemplates;
			ExportTargetId = exportTargetId;
			ExportType = type;
			_folder = folder;
			_postDiffScript = postDiffScript;
			_postFullScript = postFullScript;
			StopWatch = new StopWatchContext(GetType().Name);

			Variables = new Dictionary<string, object>(sqlTemplates.GetVariables(), System.StringComparer.OrdinalIgnoreCase);
			foreach (var variable in sqlTemplates.GetVariables(folder))
				Variables[variable.Key] = variable.Value;

			Variables["ExportTarget"] = exportTargetId;
			Variables["IsDiffExport"] = type == ExportType.Diff;
			Variables["TableName"] = tableName;
			Variables.TryGetValue(type == ExportType.Diff ? diffFilterVariable : fullFilterVariable, out var filter);
			Variables[filterVariable] = filter ?? string.Empty;
		}

		/// <summary>
		/// The statement of the folder's query with the variables evaluated (text, then Velocity).
		/// </summary>
		protected string GetSql(string queryName)
		{
			var statement = SqlTemplates.GetQuery(_folder, queryName, SqlCommandType.Query)?.Statement;
			return statement.IsNullOrEmptyAfterTrim() ? null : Variables.EvalVelocity(Variables.Eval(statement));
		}

		/// <summary>
		/// The records of the folder's query.
		/// </summary>
		public List<T> Select<T>(string queryName)
		{
			var sql = GetSql(queryName);
			var result = sql == null ? new List<T>() : DbContext.Connection.SqlList<T>(sql, Parameters);
			StopWatch.Measure(queryName, true);
			return result;
		}

		public void Commit()
		{
			var sql = GetSql(ExportType == ExportType.Diff ? _postDiffScript : _postFullScript);
			if (sql != null)
				DbContext.Connection.ExecuteNonQuery(sql, Parameters);
			StopWatch.Measure("Postscript", true);
		}

		public void Dispose()
		{
			DbContext = null;
			StopWatch?.Dispose();
			StopWatch = null;
		}
	}

	/// <summary>
	/// Export of images (SQL templates folder Images).
	/// </summary>
	public class ImageExportContext : ExportContextBase
	{
		public const string TABLE_NAME = nameof(ImageContainer);

		/// <summary>
		/// The export response the images are collected for, if any.
		/// </summary>
		public ImageExportResponse ExportInfo { get; }

		/// <summary>
		/// Only images of these owner types are exported (all when null or empty); passed to the
		/// templates as the variable OwnerTypes (e.g. 'Course','Lecturer').
		/// </summary>
		public List<OwnerType> OwnerFilter { get; }

		public ImageExportContext(IOrmLiteDbContext dbContext, ISqlTemplateRepository sqlTemplates, int exportTarget,
			ImageExportResponse exportInfo = null, List<OwnerType> ownerFilter = null, ExportType type = ExportType.Full)
			: base(dbContext, sqlTemplates, exportTarget, type, TABLE_NAME,
				SqlTemplateNames.Images.Folder, SqlTemplateNames.Images.PostDiffImage, SqlTemplateNames.Images.PostFullImage,
				SqlTemplateNames.Images.VarImageExportFilter, SqlTemplateNames.Images.VarDiffImageExportFilter, SqlTemplateNames.Images.VarFullImageExportFilter)
		{
			ExportInfo = exportInfo;
			OwnerFilter = ownerFilter;
			Variables["OwnerTypes"] = ownerFilter.IsNullOrEmpty() ? string.Empty : string.Join(",", ownerFilter.Select(o => "'" + o + "'"));
		}

		public List<ImageContainer> SelectImages() => Select<ImageContainer>(SqlTemplateNames.Images.AllImages);
	}

	/// <summary>
	/// Export of newsletter contacts (SQL templates folder Contacts).
	/// </summary>
	public class ContactExportContext : ExportContextBase
	{
		public const string TABLE_NAME = nameof(ContactNL);

		public ContactExportContext(IOrmLiteDbContext dbContext, ISqlTemplateRepository sqlTemplates, int exportTarget, ExportType type = ExportType.Full)
			: base(dbContext, sqlTemplates, exportTarget, type, TABLE_NAME,
				SqlTemplateNames.Contacts.Folder, SqlTemplateNames.Contacts.PostDiffContact, SqlTemplateNames.Contacts.PostFullContact,
				SqlTemplateNames.Contacts.VarContactExportFilter, SqlTemplateNames.Contacts.VarDiffContactExportFilter, SqlTemplateNames.Contacts.VarFullContactExportFilter)
		{
		}

		public List<ContactNL> SelectContacts() => Select<ContactNL>(SqlTemplateNames.Contacts.AllContacts);
	}
}

using System.Collections.Generic;
using ServiceStack;
using ServiceStack.Logging;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
	/// <summary>
	/// Images of courses, lecturers, venues and organizations: the export reads them through the
	/// SQL templates of the folder Images; saving is the course database's.
	/// </summary>
	public abstract class ImageRepositoryBase : IImageRepository
	{
		protected static readonly ILog log = LogManager.GetLogger(typeof(ImageRepositoryBase));

		public cyvivanConnectState State { get; set; }

		public virtual IEnumerable<ImageContainer> GetAllImages(ImageExportContext exportContext)
		{
			return exportContext.SelectImages();
		}

		public abstract ImageContainer SaveImage(IOrmLiteDbContext dbContext, ImageContainer data);

		/// <summary>
		/// Stores the URLs the platform gives the uploaded images on their ITEM_WEB_CHANGES rows.
		/// </summary>
		public virtual void SaveLinks(IOrmLiteDbContext dbContext, List<FileUploadDetails> files)
		{
			var p = dbContext.GetParamPrefix();
			foreach (var file in files.Safe())
			{
				if (file.Id.IsEmpty())
					continue;

				dbContext.Connection.ExecuteNonQuery(
					$"update ITEM_WEB_CHANGES set URL = {p}url where SID = {p}sid and TABLENAME = {p}tableName",
					new { url = file.Url.Truncate(512), sid = file.Id.LocalId, tableName = ImageExportContext.TABLE_NAME });
			}
		}
	}
}

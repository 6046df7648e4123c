using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.LISSY
{
    /// <summary>
    /// Files filed with a LISSY object (OLELOG rows): NAME is the file's path, relative to the OLE
    /// directory when the file lies inside it.
    /// </summary>
    public static class OleDirExtensions
    {
        /// <summary>Files the document at path with the object sid and returns the new OLELOG row.</summary>
        public static OLELOG CreateOle(this IOrmLiteDbContext db, int sid, string notiz, string path, string oleDir, int? logId, string webUrl = null, string copyright = null)
        {
            var ole = new OLELOG
            {
                Id = db.GetNextId(),
                SID = sid,
                DATUM = DateTime.Now,
                LOG_ID = logId,
                NAME = RelativeTo(path, oleDir),
                NOTIZ = notiz,
                WEB_URL = webUrl,
                COPYRIGHT = copyright,
                ROWID = Guid.NewGuid(),
            };
            db.Connection.Insert(ole);
            return ole;
        }

        public static List<OLELOG> GetOlelogsByOwnerId(this IOrmLiteDbContext db, int sid) =>
            db.Connection.Select<OLELOG>(x => x.SID == sid);

        public static OLELOG GetOlelogById(this IOrmLiteDbContext db, int id) => db.Connection.SingleById<OLELOG>(id);

        public static int DeleteOlelogsByIds(this IOrmLiteDbContext db, IEnumerable<int> ids) => db.Connection.DeleteByIds<OLELOG>(ids.ToList());

        private static string RelativeTo(string path, string dir)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(dir))
                return path;
            var root = dir.TrimEnd('\\', '/');
            if (path.Length > root.Length && path.StartsWith(root, StringComparison.OrdinalIgnoreCase) && (path[root.Length] == '\\' || path[root.Length] == '/'))
                return path.Substring(root.Length + 1);
            return path;
        }
    }
}

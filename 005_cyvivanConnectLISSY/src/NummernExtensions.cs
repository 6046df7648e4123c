using System;
using System.Collections.Generic;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    /// <summary>
    /// LISSY's ids and number ranges. Ids come from the sequence dbo.sq_NextId (report ids from
    /// the one-row table NEXTREPID, which holds the last one handed out); numbers come from the
    /// ranges of table NR.
    /// </summary>
    public static class NummernExtensions
    {
        /// <summary>
        /// The next free id. count is the number of ids the caller is about to draw; the sequence
        /// hands out each one atomically, so it needs no reservation.
        /// </summary>
        public static int GetNextId(this IOrmLiteDbContext db, int count = 1) =>
            db.Connection.SqlScalar<int>("select next value for dbo.sq_NextId");

        /// <summary>The next id of a report (table NEXTREPID).</summary>
        public static int GetNextREPId(this IOrmLiteDbContext db) => Reserve(db, "NEXTREPID", 1);

        /// <summary>The value above the largest one of the column: the id a new row of the table gets.</summary>
        public static int GetMaxValue(this IOrmLiteDbContext db, string table, string column) =>
            db.Connection.SqlScalar<int>($"select isnull(max([{column}]), 0) + 1 from [{table}]");

        /// <summary>
        /// The next number of the range NR_NAME = <paramref name="name"/>, or null when there is no
        /// such range. The range counter NR_SEQ is raised by one. When the range has SQL
        /// (NR_SQL1 to NR_SQL4 joined), it gives the number: it may use @SID (the object the number
        /// is for) and @NR_SEQ (the new counter) and is passed through <paramref name="translateSql"/>;
        /// else the number is the counter.
        /// </summary>
        public static string GenerateNumber(this IOrmLiteDbContext db, string name, string sid = null, Func<string, string> translateSql = null)
        {
            using (var tx = db.BeginTransaction(DbTransactionScope.Local))
            {
                var nr = db.Connection.Single<NR>(x => x.NR_NAME == name);
                if (nr == null)
                    return null;

                db.Connection.ExecuteSql("update NR set NR_SEQ = isnull(NR_SEQ, 0) + 1 where NR_ID = @id", new { id = nr.Id });
                var seq = db.Connection.SqlScalar<int>("select NR_SEQ from NR where NR_ID = @id", new { id = nr.Id });

                string number;
                var sql = string.Concat(nr.NR_SQL1, nr.NR_SQL2, nr.NR_SQL3, nr.NR_SQL4);
                if (string.IsNullOrWhiteSpace(sql))
                {
                    number = seq.ToString();
                }
                else
                {
                    if (translateSql != null)
                        sql = translateSql(sql);
                    number = db.Connection.SqlScalar<object>(sql, new Dictionary<string, object> { { "SID", sid }, { "NR_SEQ", seq } })?.ToString();
                }
                tx.Commit();
                return number;
            }
        }

        /// <summary>Raises the one-row counter table by count and returns its new value, the last id reserved.</summary>
        private static int Reserve(IOrmLiteDbContext db, string table, int count)
        {
            using (var tx = db.BeginTransaction(DbTransactionScope.Local))
            {
                if (db.Connection.ExecuteSql($"update {table} set ID = ID + @count", new { count }) != 1)
                    throw new InvalidOperationException($"Die Tabelle {table} muss genau eine Zeile haben.");
                var last = db.Connection.SqlScalar<int>($"select ID from {table}");
                tx.Commit();
                return last;
            }
        }
    }
}

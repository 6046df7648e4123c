/*
 * Thin extension methods that forward OrmLite calls from an IOrmLiteDbContext to its Connection,
 * so callers can write db.Insert(x) instead of db.Connection.Insert(x).
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.LISSY
{
    /// <summary>
    /// The OrmLite calls that the LISSY helpers make on the context itself; each runs on the
    /// context's connection.
    /// </summary>
    public static class OrmLiteDbContextExtensions
    {
        /// <summary>
        /// When selectIdentity is true, OrmLite returns the identity of the inserted row.
        /// </summary>
        public static long Insert<T>(this IOrmLiteDbContext db, T obj, bool selectIdentity = false) => db.Connection.Insert(obj, selectIdentity);

        public static int Update<T>(this IOrmLiteDbContext db, T obj) => db.Connection.Update(obj);

        public static List<T> Select<T>(this IOrmLiteDbContext db, string sql, object anonType = null) => db.Connection.Select<T>(sql, anonType);

        public static List<T> Select<T>(this IOrmLiteDbContext db, Expression<Func<T, bool>> predicate) => db.Connection.Select(predicate);

        /// <summary>
        /// Returns the first row that matches the predicate, or null when no row matches.
        /// </summary>
        public static T Single<T>(this IOrmLiteDbContext db, Expression<Func<T, bool>> predicate) => db.Connection.Single(predicate);

        public static T SingleById<T>(this IOrmLiteDbContext db, object idValue) => db.Connection.SingleById<T>(idValue);

        public static bool Exists<T>(this IOrmLiteDbContext db, Expression<Func<T, bool>> predicate) => db.Connection.Exists(predicate);
    }
}

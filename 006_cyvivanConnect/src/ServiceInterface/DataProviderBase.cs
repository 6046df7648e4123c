/*
 * Runs a configured report query against an OrmLite connection and returns its rows as a DataSet
 * or as a list of column-to-value dictionaries. Both public entry points feed the shared Collect
 * routine, which runs an optional pre-script, then the main select with an optional ORDER BY, then
 * an optional post-script. Each script first goes through WhereClauseInfo.Eval for variable
 * substitution. The row reader is passed in as a delegate, so the empty-result check and the error
 * wrapping stay in one place. Errors leave as NoDataFoundException or ReportingDataException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using cyvivan.Connect.ServiceModel;
using ServiceStack.Logging;
using ServiceStack.OrmLite;

namespace cyvivan.Connect.ServiceInterface
{
    public abstract class DataProviderBase : IDataProvider
    {
        /// <summary>
        /// Name given to the table that FillDataSet loads into the returned DataSet.
        /// </summary>
        public const string DEFAULT_TABLENAME = "LISSY";
        private static readonly ILog s_log = LogManager.GetLogger(typeof(DataProviderBase));

        protected readonly ISqlDialectHelper _sqlDialectHelper;

        public DataProviderBase(ISqlDialectHelper sqlDialectHelper)
        {
            _sqlDialectHelper = sqlDialectHelper;
        }

        public WhereClauseSqlBuilder CreateWhereClauseBuilder()
        {
            // Seeds the builder with an always-true condition, so the clause filters nothing until
            // conditions are added.
            return new WhereClauseSqlBuilder(_sqlDialectHelper, "where 1=1");
        }

        /// <summary>
        /// Holt einen Datensatz zu der angegebenen Abfrage, einem evtl. Filteraudruck (z.B.Schrank, Box) mit ggf. aktuellen Filterwerten.
        /// </summary>
        public virtual DataSet CollectDataSet(IOrmLiteDbContext dbContext, IExtendedSqlQuery query, WhereClauseInfo whereClauseInfo)
        {
            return Collect(dbContext, query, whereClauseInfo, FillDataSet);
        }

        public virtual List<IDictionary<string, object>> CollectDynamicData(IOrmLiteDbContext dbContext, IExtendedSqlQuery query, WhereClauseInfo whereClauseInfo)
        {
            return Collect(dbContext, query, whereClauseInfo, FillDynamicObjects);
        }

        /// <summary>
        /// Exceptions are handled in two layers. The inner catch rethrows NoDataFoundException and
        /// wraps anything else. The outer catch lets NoDataFoundException and
        /// ReportingDataException through and wraps the rest, including the inner wrapper, as
        /// ReportingDataException.
        /// </summary>
        private T Collect<T>(IOrmLiteDbContext dbContext, IExtendedSqlQuery query, WhereClauseInfo whereClauseInfo, Func<IOrmLiteDbContext, IExtendedSqlQuery, ParameterizedSql, T> resultCollector)
        {
            try
            {
                // The pre-script sits inside this try, so the finally block runs the post-script
                // even when the pre-script fails.
                try
                {
                    //?SqlPreProc
                    if(!string.IsNullOrEmpty(query.SqlPre))
                    {
                        var parScript = whereClauseInfo.Eval(query.SqlPre, query.UseSqlTranslator);
                        s_log.Debug($"PRE-Skript: {parScript.Sql}");
                        // Args come from WhereClauseInfo, so the pre-script binds the same
                        // parameter values as the main select.
                        var affRows = dbContext.Connection.ExecuteNonQuery(parScript.Sql, parScript.Args);
                        s_log.Debug($"PRE-Skript for query {query.Id}-{query.Name} affected {affRows} records.");
                    }

                    string sqlMain = query.SqlMain;
                    // ORDER BY is appended before evaluation, so variables in it are substituted
                    // too; e.g. SqlMain "select * from T" with SqlOrderBy "Name" becomes "select *
                    // from T ORDER BY Name".
                    if (!string.IsNullOrEmpty(query.SqlOrderBy))
                        sqlMain += " ORDER BY " + query.SqlOrderBy;

                    var parScriptMain = whereClauseInfo.Eval(sqlMain, query.UseSqlTranslator);

                    //?SqlQuery
                    s_log.Debug($"SELECT-Skript: {parScriptMain.Sql}");
                    // The delegate decides the result shape and may throw NoDataFoundException for
                    // an empty result.
                    return resultCollector(dbContext, query, parScriptMain);
                }
                catch (NoDataFoundException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new Exception($"Daten für Abfrage '{query.Id}-{query.Name}' konnten nicht gesammelt werden!", ex);
                }
                finally
                {
                    // Runs whether the main part succeeded or failed; an exception raised here
                    // replaces any exception already leaving the try block.
                    try
                    {
                        //?SqlPostProc
                        if (!query.SqlPost.IsNullOrEmpty())
                        {
                            var parScript = whereClauseInfo.Eval(query.SqlPost, query.UseSqlTranslator);
                            s_log.Debug($"POST-Skript: {parScript.Sql}");
                            var affRows = dbContext.Connection.ExecuteNonQuery(parScript.Sql, parScript.Args);
                            s_log.Debug($"POST-Skript for query {query.Id}-{query.Name} affected {affRows} records.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // With the flag set, the post-script error propagates and the outer catch
                        // wraps it; otherwise it is only logged and the query result stands.
                        if (query.ThrowOnPostscriptError)
                        {
                            s_log.Error("Error in post script => Abort!", ex);
                            throw;
                        }
                        else
                        {
                            s_log.Warn("Error in post script => Ignore!", ex);
                        }
                    }
                }
            }
            catch (NoDataFoundException)
            {
                throw;
            }
            catch (ReportingDataException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ReportingDataException($"Daten für Abfrage '{query.Id}-{query.Name}' konnten nicht gesammelt werden!", ex);
            }
        }

        /// <summary>
        /// Reads the result into a DataSet. No tables, or no rows in the first table, counts as
        /// empty. An empty result throws NoDataFoundException unless AllowEmpyResult is set, in
        /// which case a warning is logged and the empty set is returned.
        /// </summary>
        private static DataSet FillDataSet(IOrmLiteDbContext dbContext, IExtendedSqlQuery query, ParameterizedSql mainScript)
        {
            DataSet resutSet = dbContext.Connection.FillDataSet(mainScript.Sql, DEFAULT_TABLENAME, mainScript.Args);

            if (resutSet.Tables.Count < 1 || resutSet.Tables[0].Rows.Count < 1)
            {
                if (!query.AllowEmpyResult)
                    throw new NoDataFoundException($"Für die Abfrage '{query.Id}-{query.Name}' konnten keine Daten gefunden werden!");

                s_log.WarnFormat($"Selektionsstatement der Abfrage '{query.Id}-{query.Name}' gibt keine Daten aus!");
            }
            else
                s_log.Debug($"Selektionsstatement der Abfrage '{query.Id}-{query.Name}' gibt {resutSet.Tables[0].Rows.Count} DS aus.");

            return resutSet;
        }

        /// <summary>
        /// Same empty-result rule as FillDataSet, applied to the list of row dictionaries built
        /// from DynamicQuery.
        /// </summary>
        private static List<IDictionary<string, object>> FillDynamicObjects(IOrmLiteDbContext dbContext, IExtendedSqlQuery query, ParameterizedSql script)
        {
            var resutSet = dbContext
                .DynamicQuery(script.Sql, script.Args, false)
                .ToList();

            if (resutSet.IsNullOrEmpty())
            {
                if (!query.AllowEmpyResult)
                    throw new NoDataFoundException($"Für die Abfrage '{query.Id}-{query.Name}' konnten keine Daten gefunden werden!");

                s_log.WarnFormat($"Selektionsstatement der Abfrage '{query.Id}-{query.Name}' gibt keine Daten aus!");
            }
            else
                s_log.Debug($"Selektionsstatement der Abfrage '{query.Id}-{query.Name}' gibt {resutSet.Count} DS aus.");

            return resutSet;
        }
    }
}

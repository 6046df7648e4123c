/*
 * Builds SQL that reads extra fields for a record and writes changed values back. On the read
 * path, each static column is read from its own table, a custom expression or a zt{MskId} alias of
 * ZUSATZ_TEXT. Where allowed, dynamic columns are pivoted out of key/value rows in
 * ZUSATZFELD_VALUES. Both read methods fill metadata.SqlSelect, whose {0} gets the column list and
 * {1} the join text. The zt aliases made by GenerateSqlStaticColumnExpr only resolve because
 * GenerateSqlLongStaticJoinExpr emits matching joins. On the save path, SaveDynamicData resolves
 * each table's id from the context, then runs one parameterised UPDATE for static fields before
 * SaveDynamicFields for the same table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ServiceStack;
using ServiceStack.Logging;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ServiceStack.Text;

namespace cyvivan.Connect.LISSY
{
    public static partial class ExtraFieldsExtensions
    {
        /// <summary>
        /// Only used for warnings: the save path logs these and carries on without throwing.
        /// </summary>
        static readonly ILog s_log = LogManager.GetLogger(typeof(ExtraFieldsExtensions));

        /// <summary>
        /// Returns false with an empty string when metadata is null, has no columns or has no id
        /// getter, or when no column survives the pivot check.
        /// </summary>
        public static bool GetLoadDynamicDataSql<TContext>(this IOrmLiteDbContext dbContext, DynamicDataMetaData<TContext> metadata, out string sql)
        {
            if (metadata != null && !metadata.Columns.IsNullOrEmpty() && metadata.GetIdValue != null)
            {
                // The pivot is used only when the server is not SQL Server 2005, a join column is
                // set and at least one column is dynamic. Otherwise dynamic columns are dropped
                // from the select.
                bool useDynamicColumns = !dbContext.IsSqlServer2005
                    && !metadata.SqlDynamicFieldsJoinColumn.IsNullOrEmpty()
                    && metadata.Columns.Safe().Any(x => !x.Static);
                // Example: one static and two dynamic columns on SQL Server 2005 leaves only the
                // static column here.
                var columns = metadata.Columns.Where(x => useDynamicColumns || x.Static).ToArray();

                if (columns.Length > 0)
                {
                    // Dynamic columns are read from the pivot alias under their key and renamed to
                    // Name, so callers see the same names for both kinds.
                    string lstColumns = columns.Select(c => c.Static
                        ? GenerateSqlStaticColumnExpr(c)
                        : "[pvt].[" + c.ColumnName + "] as [" + c.Name + "]").ConcatStrings(", " + Environment.NewLine);
                    string joinSql = string.Empty;

                    if (useDynamicColumns)
                    {
                        // {0} filters the value rows and {1} lists the pivot columns. max picks a
                        // single value per SID and key. The left outer join keeps records that
                        // have no extra values.
                        joinSql = "left outer join\r\n(\r\nSELECT v.[SID], v.[KEY] as COLUMN_NAME, v.[VALUE] as COLUMN_VALUE\r\nFROM ZUSATZFELD_VALUES v\r\nWHERE ({0})\r\n) p\r\nPIVOT\r\n(\r\n    max(COLUMN_VALUE)\r\n\r\n    FOR COLUMN_NAME IN({1})\r\n) \r\nAS pvt on pvt.[SID] = " + metadata.SqlDynamicFieldsJoinColumn;
                        // Each dynamic column matches on both MskId and key, e.g. MskId 3 and key
                        // A give (v.[MSK_ID] = 3 and v.[KEY] = 'A'), joined with or.
                        string whereClause = metadata.Columns.Where(x => !x.Static).Select(x => $"(v.[MSK_ID] = {x.MskId} and v.[KEY] = '{x.ColumnName}')").ConcatStrings(" or ");
                        string columnRefs = metadata.Columns.Where(x => !x.Static).Select(x => "[" + x.ColumnName + "]").ConcatStrings(", ");
                        // Long-text joins are appended after the pivot and get only the static
                        // columns, so only tables that are actually read are joined.
                        joinSql = string.Format(joinSql, whereClause, columnRefs) + GenerateSqlLongStaticJoinExpr(metadata, metadata.Columns.Where(x => x.Static));
                        sql = string.Format(metadata.SqlSelect, lstColumns, joinSql);
                    }
                    else
                    {
                        // Without the pivot only the long-text joins are added, so the zt aliases
                        // used by static columns exist.
                        sql = string.Format(metadata.SqlSelect, lstColumns, GenerateSqlLongStaticJoinExpr(metadata, columns));
                    }
                    return true;
                }
            }

            sql = string.Empty;
            return false;
        }

        /// <summary>
        /// Static-only variant that returns false when no static column exists; it does not check
        /// the server version or the id getter.
        /// </summary>
        public static bool GetLoadDynamicDataStaticSql<TContext>(this DynamicDataMetaData<TContext> metadata, out string sql)
        {
            var staticColumns = metadata.Columns.Safe().Where(x => x.Static).ToArray();
            if (staticColumns.IsNullOrEmpty())
            {
                sql = string.Empty;
                return false;
            }

            var columnsClause = new StringBuilder("");
            // AppendLine leaves a trailing newline after the column list inside the {0} slot.
            columnsClause.AppendLine(staticColumns.Select(c => GenerateSqlStaticColumnExpr(c)).ConcatStrings(", " + Environment.NewLine));

            string joinSql = GenerateSqlLongStaticJoinExpr(metadata, staticColumns);

            sql = string.Format(metadata.SqlSelect, columnsClause.ToString(), joinSql);
            return true;
        }

        /// <summary>
        /// Order matters: CustomSqlRead wins, then ZUSATZ_TEXT with a positive MskId uses the zt
        /// alias, and anything else is qualified by its table name.
        /// </summary>
        private static string GenerateSqlStaticColumnExpr(DynamicDataFieldMetadata c)
        {
            if (!string.IsNullOrWhiteSpace(c.CustomSqlRead))
            {
                return $"{c.CustomSqlRead} as [{c.Name}]";
            }
            else if (c.TableName.EqualsIgnoreCase("ZUSATZ_TEXT") && c.MskId > 0)
            {
                // MSK-based long text using left outer join with alias (see GenerateSqlLongStaticJoinExpr).
                return $"[zt{c.MskId}].[{c.ColumnName}] as [{c.Name}]";
            }
            else
            {
                return "[" + c.TableName + "].[" + c.ColumnName + "] as [" + c.Name + "]";
            }
        }

        /// <summary>
        /// Emits one join per table entry with a positive MskId and a join column, but only when
        /// some requested static column has the same table name (case-insensitive) and MskId.
        /// Example: MskId 4 gives " left outer join ZUSATZ_TEXT zt4 on &lt;join column&gt;=zt4.SID
        /// and zt4.SID &gt; 0". Returns an empty string when nothing matches.
        /// </summary>
        private static string GenerateSqlLongStaticJoinExpr<TContext>(DynamicDataMetaData<TContext> metadata, IEnumerable<DynamicDataFieldMetadata> staticColumns)
        {
            string joinSql = string.Empty;

            // Join long-text tables (ZUSATZ_TEXT etc.) only if columns from the respective table have been requested
            foreach (var table in metadata.Tables.Where(t => t.MskId > 0 && !string.IsNullOrWhiteSpace(t.SqlJoinColumnLongStaticFields) && staticColumns.Safe().Any(c => string.Equals(c.TableName, t.TableName, StringComparison.OrdinalIgnoreCase) && c.MskId == t.MskId)))
            {
                joinSql += $" left outer join ZUSATZ_TEXT zt{table.MskId} on {table.SqlJoinColumnLongStaticFields}=zt{table.MskId}.SID and zt{table.MskId}.SID > 0";
            }

            return joinSql;
        }

        /// <summary>
        /// Tables without an id getter or name are skipped, as are ids of zero or below and tables
        /// with no matching columns. Columns match by table name and either MskId 0 or the table's
        /// own MskId.
        /// </summary>
        public static void SaveDynamicData<TContext>(this IOrmLiteDbContext db, IDictionary<string, object> dynamicData, DynamicDataMetaData<TContext> metadata, TContext context)
        {
            if (metadata != null && !metadata.Tables.IsNullOrEmpty() && !metadata.Columns.IsNullOrEmpty())
            {
                foreach (var table in metadata.Tables.Safe())
                {
                    if (table.GetIdValue != null && !string.IsNullOrWhiteSpace(table.TableName))
                    {
                        var id = table.GetIdValue(context);
                        var metaColumns = metadata.Columns.Where(col => table.TableName.EqualsIgnoreCase(col.TableName) && (col.MskId == 0 || col.MskId == table.MskId)).ToArray();
                        if (id > 0 && metaColumns.Length > 0)
                        {
                            SaveStaticFields(db, metaColumns, dynamicData, table.MskId, table.TableName, table.SqlUpdateWhere, id);

                            SaveDynamicFields(db, metaColumns, dynamicData, table.MskId, id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only static, writable columns whose MskId equals the table's. A column with MskId
        /// 0 passed in by SaveDynamicData is therefore dropped here unless the table's MskId is
        /// also 0.
        /// </summary>
        private static void SaveStaticFields(this IOrmLiteDbContext dbContext, 
            IEnumerable<DynamicDataFieldMetadata> columns,
            IDictionary<string, object> dynamicData,
            int mskId,
            string tableName,
            string whereClause,
            int sid)
        {
            var metaColumns = columns.Where(x => x.Static && x.MskId == mskId && !x.Readonly).ToArray();
            if (metaColumns.Length > 0)
            {
                // Keys ignore case; "id" carries the sid so whereClause can refer to it as a
                // parameter.
                var paramValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "id", sid } };

                // Create empty ZUSATZ_TEXT record if it does not exist
                if (tableName.EqualsIgnoreCase("ZUSATZ_TEXT") && !dbContext.Connection.Exists<ZUSATZ_TEXT>(zt => zt.SID == sid))
                    dbContext.Connection.Insert(new ZUSATZ_TEXT { SID = sid, ROWID = Guid.NewGuid() }, false);
            
                var sqlCmd = new StringBuilder("update [" + tableName + "] ");
                sqlCmd.AppendLine("set ");

                bool isFirstLine = true;
                // With prefix p, the column at index 2 is written as p2 in the SQL while its value
                // is stored under key "2".
                string paramPrefix = dbContext.GetParamPrefix();
                for (int i = 0; i < metaColumns.Length; i++)
                {
                    var col = metaColumns[i];
                    if (dynamicData.TryGetValue(col.Name, out var value))
                    {
                        // CustomSqlWrite is inserted as the whole set clause, and its value is
                        // bound under CustomSqlParamName instead of an index.
                        if (!string.IsNullOrWhiteSpace(col.CustomSqlParamName) && !string.IsNullOrWhiteSpace(col.CustomSqlWrite))
                        {
                            paramValues[col.CustomSqlParamName] = ConvertValueOnSave(col, value);
                            sqlCmd.AppendLine((isFirstLine ? "" : ", ") + col.CustomSqlWrite);
                        }
                        else if (DynamicDataFieldMetadata.ForceNull == value)
                        {
                            // Needs an explicit null because the parameter path below uses isnull
                            // and would keep the old value.
                            sqlCmd.AppendLine((isFirstLine ? "" : ", ") + $"[{col.ColumnName}] = null ");
                        }
                        else
                        {
                            var paramName = $"{paramPrefix}{i}";
                            paramValues[i.ToString()] = ConvertValueOnSave(col, value);
                            // isnull means a null parameter leaves the column unchanged, e.g. a
                            // date that fails to parse keeps its stored value.
                            sqlCmd.AppendLine((isFirstLine ? "" : ", ") + "[" + col.ColumnName + "] = isnull(" + paramName + ",[" + col.ColumnName + "]) ");
                        }

                        if (isFirstLine) 
                            isFirstLine = false;
                    }
                    else
                    {
                        // A field missing from dynamicData is left untouched, not cleared.
                        s_log.Warn($"Field '{col.Name}' could not be found on dynamic data object. => Skip it.");
                    }
                }

                // Still true means no set clause was written; running the statement would give
                // invalid SQL.
                if (isFirstLine)
                {
                    s_log.Warn($"None of the extra fields provided any data. Skip update.");
                    return;
                }

                sqlCmd.AppendLine("where " + whereClause);
                int nRetval = dbContext.Connection.ExecuteNonQuery(sqlCmd.ToString(), paramValues);
                // The affected-row count is only checked and logged. Fewer than one, or more than
                // one (two for pseudo tables), gives a warning and nothing is rolled back.
                if (nRetval < 1)
                {
                    s_log.Warn($"Could not update extra fields. Affected records: {nRetval}, expected: 1 (where: {whereClause}, {paramValues}).");
                }
                else if (nRetval > (IsPseudoTable(tableName) ? 2 : 1))
                {
                    s_log.Warn($"Update of extra fields may have affected to many records: {nRetval}, expected: 1 (where: {whereClause}, {paramValues}).");
                }
            }
        }

        private static bool IsPseudoTable(string table)
        {
            // Tables for which the update may report up to two affected rows without a warning.
            return table.IsIn(StringComparer.OrdinalIgnoreCase, "TEILNEHMER", "FIRMA", "DOZENTEN", "INSTITUT");
        }

        private static object ConvertValueOnSave(DynamicDataFieldMetadata column, object value)
        {
            // A column is treated as boolean when DataType contains "bool" or it is feld19/feld20.
            // The value goes through StringHelper.ToBoolean and then ToJN.
            if (column.DataType?.Contains("bool") == true || column.ColumnName?.In(StringComparison.CurrentCultureIgnoreCase, "feld19", "feld20") == true)
            {
                return StringHelper.ToBoolean(value).ToJN();
            }
            else if (column.DataType?.Contains("date") == true || column.ColumnName?.In(StringComparison.CurrentCultureIgnoreCase, "feld11", "feld12", "feld13", "feld14") == true)
            {
                // Date columns are parsed with the current culture. An unspecified kind is kept as
                // is, UTC or local values are converted to local time, and null or unparseable
                // input yields null.
                string strVal = value?.ToString() ?? "";
                if (DateTime.TryParse(strVal, out var dtVal))
                    return dtVal.Kind == DateTimeKind.Unspecified ? dtVal : dtVal.ToLocalTime();
                return null;
            }
            else
            {
                // All other values are sent as strings; null stays null, so isnull keeps the old
                // column value.
                return value?.ToString();
            }
        }
    }
}

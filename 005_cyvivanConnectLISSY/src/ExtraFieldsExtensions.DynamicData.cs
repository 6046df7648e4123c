using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public static partial class ExtraFieldsExtensions
    {
        /// <summary>
        /// The extra fields of the context object as one row (field name to value), read with the
        /// select of the metadata and the context's id as @id; null when the metadata selects no
        /// field.
        /// </summary>
        public static IDictionary<string, object> LoadDynamicData<TContext>(this IOrmLiteDbContext dbContext, DynamicDataMetaData<TContext> metadata, TContext context)
        {
            if (!dbContext.GetLoadDynamicDataSql(metadata, out var sql))
                return null;
            return dbContext.DynamicQuery(sql, new { id = metadata.GetIdValue(context) }).FirstOrDefault();
        }

        /// <summary>
        /// Writes the dynamic (not static, not read-only) fields found in the data as key-value rows
        /// of ZUSATZFELD_VALUES (SID, MSK_ID, KEY = column name); a field set to ForceNull loses
        /// its row. A field of MskId 0 is stored under the table's MskId.
        /// </summary>
        private static void SaveDynamicFields(IOrmLiteDbContext db, IEnumerable<DynamicDataFieldMetadata> columns, IDictionary<string, object> dynamicData, int mskId, int sid)
        {
            foreach (var col in columns.Where(x => !x.Static && !x.Readonly && (x.MskId == 0 || x.MskId == mskId)))
            {
                if (!dynamicData.TryGetValue(col.Name, out var value))
                    continue;

                var colMskId = col.MskId == 0 ? mskId : col.MskId;
                var row = db.Connection.Single<ZUSATZFELD_VALUES>(x => x.SID == sid && x.MSK_ID == colMskId && x.KEY == col.ColumnName);
                if (DynamicDataFieldMetadata.ForceNull == value)
                {
                    if (row != null)
                        db.Connection.DeleteById<ZUSATZFELD_VALUES>(row.Id);
                    continue;
                }

                row = row ?? new ZUSATZFELD_VALUES { SID = sid, MSK_ID = colMskId, KEY = col.ColumnName };
                row.VALUE = ConvertValueOnSave(col, value)?.ToString();
                db.Connection.Save(row);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    /// <summary>
    /// Describes how the extra fields (Zusatzfelder) of one area are read and written for a context
    /// object: SqlSelect takes the column list as {0} and the join text as {1}; the dynamic fields
    /// (ZUSATZFELD_VALUES) join on SqlDynamicFieldsJoinColumn; each table says how its row is found.
    /// </summary>
    public class DynamicDataMetaData<TContext>
    {
        public DynamicDataArea Area { get; set; }
        public DynamicDataFieldMetadata[] Columns { get; set; }
        public string SqlSelect { get; set; }
        public string SqlDynamicFieldsJoinColumn { get; set; }
        public Func<TContext, int> GetIdValue { get; set; }
        public List<DynamicDataTableMetaData<TContext>> Tables { get; set; }
    }

    /// <summary>
    /// One table holding extra fields: its MskId, the where clause of its update (with @id) and,
    /// for long texts, the column its ZUSATZ_TEXT join uses.
    /// </summary>
    public class DynamicDataTableMetaData<TContext>
    {
        public string TableName { get; set; }
        public int MskId { get; set; }
        public string SqlUpdateWhere { get; set; }
        public string SqlJoinColumnLongStaticFields { get; set; }
        public Func<TContext, int> GetIdValue { get; set; }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Configuration read from the database and shared with the web site: combo box entries, the
    /// metadata of the dynamic (extra) fields and the discounts users may choose.
    /// </summary>
    [DataContract]
    public class SharedConfiguration
    {
        [DataMember]
        public Dictionary<string, List<ComboxItem>> ComboBoxItems { get; set; }

        [DataMember]
        public Dictionary<DynamicDataArea, List<DynamicDataFieldMetadata>> DynamicDataFields { get; set; }

        [DataMember]
        public List<DiscountDetails> UserDiscounts { get; set; }

        /// <summary>
        /// The dynamic fields of one area; none when the area has no entry.
        /// </summary>
        public IEnumerable<DynamicDataFieldMetadata> GetDynamicDataMeta(DynamicDataArea area)
        {
            if (DynamicDataFields != null && DynamicDataFields.TryGetValue(area, out var fields) && fields != null)
            {
                return fields;
            }

            return Enumerable.Empty<DynamicDataFieldMetadata>();
        }
    }

    [DataContract]
    public class ComboxItem
    {
        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Value { get; set; }
    }

    /// <summary>
    /// One dynamic (extra) field: where it is stored and how it is read and written.
    /// </summary>
    [DataContract]
    public class DynamicDataFieldMetadata
    {
        /// <summary>
        /// Set as a field's value to write SQL null; compared by reference.
        /// </summary>
        public static readonly object ForceNull = new object();

        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DynamicDataArea Area { get; set; }

        [DataMember]
        public string TableName { get; set; }

        [DataMember]
        public string ColumnName { get; set; }

        [DataMember]
        public int MskId { get; set; }

        [DataMember]
        public string DataType { get; set; }

        [DataMember]
        public bool Static { get; set; }

        [DataMember]
        public bool Readonly { get; set; }

        [DataMember]
        public string CustomSqlRead { get; set; }

        [DataMember]
        public string CustomSqlWrite { get; set; }

        [DataMember]
        public string CustomSqlParamName { get; set; }
    }

    /// <summary>
    /// The versions and kind of the service and its database, sent with the configuration.
    /// </summary>
    [DataContract]
    public class StatusSummary
    {
        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string DbmsVersion { get; set; }

        [DataMember]
        public DbTypeEnum DbType { get; set; }

        [DataMember]
        public TargetSystemEnum TargetSystemType { get; set; }

        [DataMember]
        public string DbVersion { get; set; }
    }
}

/*
 * Adapts OrmLite's SQL Server dialect so GlobalId fields are stored as their local id, and
 * DateTime and BookableEnum values read from the database are adjusted. Inline SQL goes through
 * GetQuotedValue and parameters through SetParameterValue; both turn a null GlobalId, or one with
 * an empty LocalId, into NULL. Reads go through SetDbValue, which rebuilds a GlobalId with the
 * vendor id from the state given to the constructor.
 */
using ServiceStack.OrmLite;
using ServiceStack.OrmLite.SqlServer;
using System;
using System.Data;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect {
    /// <summary>
    /// Fixes in this dialect
    /// </summary>
    public class cyvivanConnectSqlServerDialectProvider : SqlServerOrmLiteDialectProvider {

        /// <summary>
        /// Supplies VendorId when GlobalId columns are read, so it must be set before any such
        /// read.
        /// </summary>
        private cyvivanConnectState _state;

        public cyvivanConnectSqlServerDialectProvider(cyvivanConnectState state) {
            _ensureUtc = false;
            _state = state;
        }
        public override string GetQuotedValue(object value, Type fieldType) {
            if (fieldType == typeof(GlobalId)) {
                if (value == null) {
                    return "NULL";
                }
                var gbId = (GlobalId)value;
                if (string.IsNullOrEmpty(gbId.LocalId)) {
                    return "NULL";
                }
                return base.GetQuotedValue(gbId.LocalId);
            }
            return base.GetQuotedValue(value, fieldType);
        }
        public override void SetDbValue(FieldDefinition fieldDef, IDataReader reader, int colIndex, Object instance) {
            // Database NULLs are handled here first, so only non-null values reach the GlobalId
            // parse below.
            if (OrmLiteUtils.HandledDbNullValue(fieldDef, reader, colIndex, instance)) {
                return;
            }

            if (fieldDef.FieldType == typeof(GlobalId)) {
                var global = reader.GetValue(colIndex);
                var tmp = GlobalIdExtensions.ParseGlobalId(global == null ? string.Empty : global.ToString(), _state.VendorId, DbExtensions.GetGlobalIdTypeCode(instance, fieldDef.Name));
                try {
                    // A NullReferenceException from the setter is swallowed, leaving the property
                    // unchanged.
                    fieldDef.SetValueFn.Invoke(instance, tmp);
                } catch (NullReferenceException) {
                }
            } else {
                base.SetDbValue(fieldDef, reader, colIndex, instance);
            }
        }
        public override void SetParameterValue<T>(FieldDefinition fieldDef, IDataParameter p, object obj) {
            if (fieldDef.FieldType == typeof(GlobalId)) {
                // global idz
                var globalId = fieldDef.GetValue(obj);
                if (globalId == null) {
                    p.Value = DBNull.Value;
                    return;
                }
                var gbId = (GlobalId)globalId;
                if (string.IsNullOrEmpty(gbId.LocalId)) {
                    p.Value = DBNull.Value;
                    return;
                }
                p.Value = gbId.LocalId;
                return;
            }
            base.SetParameterValue<T>(fieldDef, p, obj);
        }
        public override object ConvertDbValue(object value, Type type) {

            if (type == typeof(DateTime)) {
                var date = (DateTime)base.ConvertDbValue(value, type);
                // An Unspecified value keeps its clock time and is only marked Local, so 10:00
                // stays 10:00; Utc or Local values go through ToLocalTime.
                if (date.Kind == DateTimeKind.Unspecified) return DateTime.SpecifyKind(date, DateTimeKind.Local);
                return (date).ToLocalTime();
            } else if (type == typeof(BookableEnum)) {
                // Only a bool raw value is mapped here; any other value falls through to the base
                // conversion.
                if (value is bool b) return (StringHelper.ToBoolean(value) ? BookableEnum.Bookable : BookableEnum.NotBookable);
            }
            return base.ConvertDbValue(value, type);
        }

    }
}

using ServiceStack;
using ServiceStack.OrmLite;
using ServiceStack.OrmLite.Oracle;
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;

namespace cyvivan.Connect {
    /// <summary>
    /// Forked OrmLite.Oracle Dialect. 
    /// <para>
    /// Reason: <b>BLOB</b> handled by <i>RAW</i> type was ritual suicide for performance. On our servers more than 200M of text from db blob tables every minute.
    /// Changing the <c>ConvertToDbTypeFn</c> pointer did not work, as it is a readonly field. Marked as <c>Obsolete</c> in ServiceStack, too.
    /// Type byte[] is now a BLOB by default. but we have to override <c>BlobColumnDefinition</c> to "CLOB"</para>
    /// <para>
    /// Additional changes:
    /// </para>
    /// <para>* For tables, that have lost their trigger/s <i>sequence.currval</i> ist null. The nextvall is fetched then.</para>
    /// <para>* removed some reserved words</para>
    /// </summary>
    public class cyvivanConnectOracleSqlDialectProvider : OracleOrmLiteDialectProvider {
        private const int MAX_METADATA_LOOKUPS = 10;

        public cyvivanConnectState _state { get; set; }       
        
        /// <summary>
        /// <para>
        /// Overridden Option removes <c>Type</c> and <c>Password</c> from reserved words. 
        /// So they are available now for tables, fields and views.</para>
        /// </summary>
        public cyvivanConnectOracleSqlDialectProvider(cyvivanConnectState state, bool managedClient) : base(false, false, managedClient ? "Oracle.ManagedDataAccess.Client" : "Oracle.DataAccess.Client") {
            ReservedNames.Remove("TYPE");
            ReservedNames.Remove("PASSWORD");
            _state = state;
            this.BlobColumnDefinition = "CLOB";
        }

        public override long InsertAndGetLastInsertId<T>(IDbCommand dbCmd) {
            // The insert runs here first, so CURRVAL below is read in the same session after the
            // trigger or NEXTVAL has advanced the sequence.
            dbCmd.ExecuteScalar();
            var modelDef = GetModel(typeof(T));
            var fieldDef = modelDef.PrimaryKey;
            if (fieldDef == null) {
                return 0;
            }
            if (fieldDef.AutoIncrement) {
                // Sequences listed in MustFetchAutoIncrementIdBeforeInsert already had NEXTVAL
                // fetched in SetParameterValues, so their id is read back from the bound parameter
                // below instead of CURRVAL.
                if (!MustFetchAutoIncrementIdBeforeInsert(fieldDef)) {
                    try {
                        dbCmd.CommandText = $"SELECT {fieldDef.Sequence}.CURRVAL FROM dual";
                        // CURRVAL is per session; it is only defined if something in this session
                        // (usually the insert trigger) called NEXTVAL.
                        return Convert.ToInt64(dbCmd.ExecuteScalar());
                    } catch (OracleException e) when (e.Number == 8002) {
                        // ORA-08002: sequence USER.PROCESS_UPLOADS_PR_UPLOAD_ID_SEQ.CURRVAL is not yet defined in this session
                        // fallback: NEXTVAL. This might fail, if the trigger had also a increment. 
                        dbCmd.CommandText = $"SELECT {fieldDef.Sequence}.NEXTVAL FROM dual";
                        // This consumes a fresh value, so the returned id is one past the row just
                        // inserted whenever the insert itself advanced the sequence.
                        return Convert.ToInt64(dbCmd.ExecuteScalar());
                    }
                }
            }
            var dbParam = (DbParameter)dbCmd.Parameters[this.GetParam(SanitizeFieldNameForParamName(fieldDef.FieldName))];
            // No matching parameter yields 0, the same result as a model without a primary key.
            if(dbParam == null) { return 0; }
            return Convert.ToInt64(dbParam.Value);
        }

        /// <summary>
        /// Handling the DateTimeKind and booleans stored as "1"/"0"
        /// </summary>
        public override object ConvertDbValue(object value, Type type) {
            // The base conversion runs first; only its result is adjusted, so other types pass
            // through unchanged.
            var val = base.ConvertDbValue(value, type);
            if (type == typeof(DateTime)) {
                if (val is DateTime date) {
                    // Oracle DATE carries no zone, so unspecified values are treated as local
                    // time; values with a kind keep it.
                    if (date.Kind == DateTimeKind.Unspecified) return DateTime.SpecifyKind(date, DateTimeKind.Local);
                }
            } else if (type == typeof(BookableEnum)) {
                // Only the strings "1" and "0" are remapped; any other stored value keeps the base
                // conversion.
                if(value.ToString() == "1" || value.ToString() == "0") return (StringHelper.ToBoolean(value) ? BookableEnum.Bookable : BookableEnum.NotBookable);
            }
            return val;
        }

        private bool MustFetchAutoIncrementIdBeforeInsert(FieldDefinition fieldDef) {
            // An empty sequence name means the value is always fetched before the insert, with a
            // name derived from table and field.
            if (string.IsNullOrEmpty(fieldDef.Sequence) ) {
                // fallback - apparently that was the intended behaviour on ISA
                return true;
            }
            // Prefix checks are case-insensitive, while the switch below compares exact case.
            if (fieldDef.Sequence.StartsWithIgnoreCase("ITEM_FB_") || fieldDef.Sequence.StartsWithIgnoreCase("ITEM_FEEDBACK") || fieldDef.Sequence.StartsWithIgnoreCase("ITEM_PM_")) {
                // fallback - apparently that was the intended behaviour in new(er) table/NEXTVAL relations.
                // OrmLiteAutoQueryOracle uses default behaviour for sequence names - which is not posible with our table 
                // and sequence names.
                return true;
            }
            switch (fieldDef.Sequence) {
                // exptption for tables that are gathering data over and over
                case "ITEM_CHAT_C_M_ID_GEN":
                case "ITEM_USER_SET_ID_GEN":
                case "ITEM_PUSH_SUB_ID_GEN": // Service_Internal
                // sequences still counted by hand via SEQ_AUTO table
                case "SEQ_AUTO_FOTO":
                case "SEQ_AUTO_STAMMBV":
                case "SEQ_AUTO_DAT_DOC":
                case "SEQ_AUTO_GUTSCHEINE":
                case "SEQ_AUTO_EPAYMENT":
                case "SEQ_GEN_HLKURS_PLANUNG":
                case "ITEM_JOBS_GENERIC_ID_GEN": // jobs !
                    return true;
            }
            // All other sequences are left to the insert trigger and read back via CURRVAL.
            return false;
        }

        /// <summary>
        /// Fetches the next sequence value for auto increment fields that need it before the insert and sets it on the object.
        /// </summary>
        public override void SetParameterValues<T>(IDbCommand dbCmd, object obj) {            
            var modelDef = GetModel(typeof(T));
            var fieldDefs = GetFieldDefinitionMap(modelDef);
            foreach (IDataParameter dbParam in dbCmd.Parameters) {
                var name = this.ToFieldName(dbParam.ParameterName);
                FieldDefinition fieldDef;
                // The loop body is empty; the lookup is retried up to MAX_METADATA_LOOKUPS times
                // and fieldDef stays null if all attempts fail.
                for (int i = 0; !fieldDefs.TryGetValue(name, out fieldDef) && i < MAX_METADATA_LOOKUPS; i++) {
                }
                if (fieldDef == null)
                    throw new ArgumentException("Field Definition '{0}' was not found".Fmt(name));
                if (fieldDef.AutoIncrement && MustFetchAutoIncrementIdBeforeInsert(fieldDef)) {
                    // we always need the seqs in Oracle
                    string field = string.IsNullOrEmpty(fieldDef.Sequence) ? Sequence(NamingStrategy.GetTableName(modelDef), fieldDef.FieldName, fieldDef.Sequence) : fieldDef.Sequence;
                    // FlattenHierarchy and NonPublic let inherited or non-public key properties be
                    // written; a missing property makes exPropInfo null and the calls below throw.
                    var exPropInfo = typeof(T).GetProperty(fieldDef.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
                    // Only INSERT statements consume a sequence value; updates reuse the id
                    // already on the object.
                    bool isInsert = dbCmd.CommandText.TrimStart().ToUpperInvariant().StartsWith("INSERT", StringComparison.InvariantCulture);
                    var id = GetNextValue(dbCmd.Connection, dbCmd.Transaction, field, exPropInfo.GetValue(obj, null), isInsert); // <- here we get the next seq value from Oracle
                    // important -> the auto increment annotated property must be numeric to be updated here
                    if (exPropInfo.PropertyType == typeof(string))
                        AutoMappingUtils.SetProperty(
                            exPropInfo,
                            obj,
                            id.ToString());
                    else if (exPropInfo.PropertyType == typeof(short) || exPropInfo.PropertyType == typeof(short?))
                        AutoMappingUtils.SetProperty(
                            exPropInfo,
                            obj,
                            Convert.ToInt16(id));
                    else if (exPropInfo.PropertyType == typeof(int) || exPropInfo.PropertyType == typeof(int?))
                        AutoMappingUtils.SetProperty(
                            exPropInfo,
                            obj,
                            Convert.ToInt32(id));
                    else if (exPropInfo.PropertyType == typeof(System.Guid) || exPropInfo.PropertyType == typeof(System.Guid?))
                        AutoMappingUtils.SetProperty(
                            exPropInfo,
                            obj,
                            id);
                    else
                        AutoMappingUtils.SetProperty(
                            exPropInfo,
                            obj,
                            Convert.ToInt64(id));
                }
                // Runs after the id is written back to obj, so the key parameter receives the
                // fetched value.
                SetParameterValue<T>(fieldDef, dbParam, obj);
            }
        }
        public override void SetParameterValue<T>(FieldDefinition fieldDef, IDataParameter p, object obj) {
            // GlobalId fields are bound by their LocalId; a null GlobalId or an empty LocalId both
            // bind DBNull.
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

        /// <summary>
        /// <see cref="GlobalId"/>s and 
        /// Decimal - Values are wrongly mapped otherwise.
        /// </summary>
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
            } else if (fieldType == typeof(decimal?) || fieldType == typeof(decimal) || fieldType == typeof(double?) || fieldType == typeof(double) || fieldType == typeof(float?) || fieldType == typeof(float)) {
                // Null is checked before the casts below, which would throw on null.
                if (value == null) {
                    return "NULL";
                }
                string newValue = "";

                // Invariant culture keeps a dot as decimal separator, e.g. 1.5 instead of "1,5"
                // under a German culture.
                if (fieldType == typeof(decimal?) || fieldType == typeof(decimal)) {
                    newValue = ((decimal)value).ToString(CultureInfo.InvariantCulture);
                } else if (fieldType == typeof(double?) || fieldType == typeof(double)) {
                    newValue = ((double)value).ToString(CultureInfo.InvariantCulture);
                } else if (fieldType == typeof(float?) || fieldType == typeof(float)) {
                    newValue = ((float)value).ToString(CultureInfo.InvariantCulture);
                }
                return newValue;
            } else
                return base.GetQuotedValue(value, fieldType);
        }

        /// <summary>
        /// This gets the <c>GlobalId</c> from the row object and exchanges it for the local id.
        /// </summary>
        public override void SetDbValue(FieldDefinition fieldDef, IDataReader reader, int colIndex, Object instance) {
            // DB nulls are handled by OrmLite and skip the GlobalId parsing.
            if (OrmLiteUtils.HandledDbNullValue(fieldDef, reader, colIndex, instance)) {
                return;
            }

            if (fieldDef.FieldType == typeof(GlobalId)) {
                var global = reader.GetValue(colIndex);
                // The raw column value is combined with the vendor id and a type code taken from
                // the instance to build the GlobalId.
                var tmp = GlobalIdExtensions.ParseGlobalId(global == null ? string.Empty : global.ToString(), _state.VendorId, DbExtensions.GetGlobalIdTypeCode(instance, fieldDef.Name));
                try {
                    fieldDef.SetValueFn.Invoke(instance, tmp);
                } catch (NullReferenceException) {
                    // There are cases when a null value is returned for a not-null value. Anyway. Not the fault of this TypeConverter.
                }
            } else {
                base.SetDbValue(fieldDef, reader, colIndex, instance);
            }
        }

        /// <summary>
        /// When setting a AutoId we can receive the incorrect ID value.
        /// </summary>
        private object GetNextValue(IDbConnection connection, IDbTransaction transaction, string sequence, object value, bool isInsert) {
            if (!isInsert) {
                // Outside an insert the current key value is reused; a value that does not parse
                // as long becomes 0, and a null value throws.
                return long.TryParse(value.ToString(), out var id) ? id : 0;
            } else {
                using (var cmd = connection.CreateCommand()) {
                    // The sequence is read inside the caller's transaction on the same connection.
                    cmd.Transaction = transaction;
                    cmd.CommandText = $"SELECT {sequence}.NEXTVAL FROM dual";
                    return cmd.LongScalar();
                }
            }
        }
    }
}

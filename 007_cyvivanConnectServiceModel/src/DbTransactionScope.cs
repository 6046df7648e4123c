/*
 * Data contract enum of fifteen transaction scope options; members are serialized by name, so
 * renaming one changes the wire value.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public enum DbTransactionScope
    {
        /// <summary>
        /// Local is value 0, the default when no scope is set explicitly.
        /// </summary>
        [EnumMember]
        Local,

        [EnumMember]
        Medium,

        [EnumMember]
        Global,

        [EnumMember]
        Skip,

        [EnumMember]
        Commit,

        [EnumMember]
        Rollback,

        [EnumMember]
        CommitInnerScope,

        [EnumMember]
        RollbackInnerScope,

        [EnumMember]
        Nested,

        [EnumMember]
        RequireNew,

        [EnumMember]
        Write,

        [EnumMember]
        NewWriteTransaction,

        [EnumMember]
        Person,

        [EnumMember]
        Extended,

        [EnumMember]
        PerSession
    }
    
}

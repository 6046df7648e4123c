/*
 * Data contract enum of database kinds; none is value 0, so an unset field names no database.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public enum DbTypeEnum
    {
        /// <summary>
        /// none is lowercase, unlike the other members.
        /// </summary>
        [EnumMember]
        none,
        [EnumMember]
        MSSQL,
        [EnumMember]
        Oracle,
        [EnumMember]
        OracleManaged,
        [EnumMember]
        Privoria49,
        [EnumMember]
        OracleUnicode,
        [EnumMember]
        Postgres,
        [EnumMember]
        MySql,
        [EnumMember]
        MariaDb
    }
}

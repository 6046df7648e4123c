using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// User settings for an user (convention: group names are the PageController names
    /// to allow unique names and cause easy identification of users settings).
    /// </summary>
    [DataContract]
    [Alias(TABLE_NAME)]
    public class UserSettings : IHasId<long>
    {
        /// <summary>
        /// Table and sequence names are database identifiers. Renaming them detaches this class
        /// from existing rows.
        /// </summary>
        public const string TABLE_NAME = "ITEM_USER_SETTINGS";
        public const string ORACLE_PK_SEQUENCE_NAME = "ITEM_USER_SET_ID_GEN";

        /// <summary>
        /// Unique id ...
        /// notes: As proposed here http://stackoverflow.com/questions/24875637/generate-column-using-ormlite-pg-sequence-or-default, 
        /// when using oracle or postgres we need to set the sequence to handle [AutoId] as such:
        ///     //enable Sequences, triggers and Functions
        ///     OnDialectInitAndOpen = (dialect, dbCmd) => {
        ///         //Setup Sequences and Triggers (on supported RDBMS's)
        ///         var autoIdFields = dialect.GetAllAutoIncrementDefinitions().ToList();
        ///         autoIdFields.Each(x => dbCmd.ExecNonQuery(x.Item2));
        ///     }                                        
        /// </summary>
        [AutoIncrement]
        [Alias("ID")]
        [Sequence(ORACLE_PK_SEQUENCE_NAME)]
        public long Id { get; set; }

        /// <summary>
        /// PersonId or WorkerId
        /// No real constraint
        /// </summary>
        [DataMember]
        [Alias("USER_ID")]
        public int UserId { get; set; }

        /// <summary>
        /// "PERSON" or "WORKER" 
        /// </summary>
        [DataMember]
        [Alias("USER_TYPE")]
        public string UserType { get; set; }

        /// <summary>
        /// Setting Group (e.g. "Programs" or "Login_Programs_Filter")
        /// </summary>
        [DataMember]
        [Alias("SETTINGS_GROUP")]
        public string SettingsGroup { get; set; }

        /// <summary>
        /// Settings
        /// </summary>
        [DataMember]
        [Alias("SETTINGS")]
        public Dictionary<string, object> Settings { get; set; }

        /// <summary>
        /// Set only when the record is first created by SetUserSettings and never changed after
        /// that.
        /// </summary>
        [DataMember]
        [Alias("CREATED_AT")]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// Refreshed on every save through SetUserSettings.
        /// </summary>
        [DataMember]
        [Alias("UPDATED_AT")]
        public DateTime? UpdatedAt { get; set; }
    }
}

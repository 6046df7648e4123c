/*
 * A confirmation record stored in the ITEM_CONFIRMATIONS table through ServiceStack OrmLite column
 * aliases, and also serialized as a data contract so service responses can carry it. A token
 * identifies each row, and a state tracks its progress. The row has creation and expiry times, an
 * optional modification time, and a context payload with its own type and id.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    [Alias ("ITEM_CONFIRMATIONS")]
    public class Confirmation : IHasId<long>
    {
        public const string PREV_TABLE_NAME = "ITEM_DOI";
        public const string TABLE_NAME = "ITEM_CONFIRMATIONS";
        public const string ORACLE_PK_SEQUENCE_NAME = "ITEM_ITEM_CONFIRMATIONS_ID_GEN";

        /// <summary>
        /// The Oracle sequence named by ORACLE_PK_SEQUENCE_NAME supplies the auto-incremented key,
        /// so the constant and the attribute must name the same sequence.
        /// </summary>
        [AutoIncrement]
        [Sequence (ORACLE_PK_SEQUENCE_NAME)]
        [Alias ("ID")]
        [DataMember]
        public long Id { get; set; }

        [Alias ("TOKEN")]
        [DataMember]
        public string Token { get; set; }

        /// <summary>
        /// DataContextType goes with the DataContext string and the DataContextId; GetConfirmation
        /// and GetConfirmationsRequest filter on the same enum.
        /// </summary>
        [Alias ("DATA_CONTEXT_TYPE")]
        [DataMember]
        public ConfirmationContextType DataContextType { get; set; }

        [Alias ("DATA_CONTEXT")]
        [DataMember]
        public string DataContext { get; set; }

        [Alias ("DATA_CONTEXT_ID")]
        [DataMember]
        public string DataContextId { get; set; }

        [Alias ("CREATED_AT")]
        [DataMember]
        public DateTime CreatedAt { get; set; }

        [Alias ("EXPIRES_AT")]
        [DataMember]
        public DateTime ExpiresAt { get; set; }

        /// <summary>
        /// ModifiedAt is nullable, unlike CreatedAt and ExpiresAt, so a row can exist with no
        /// modification time at all.
        /// </summary>
        [Alias ("MODIFIED_AT")]
        [DataMember]
        public DateTime? ModifiedAt { get; set; }

        [Alias ("STATE")]
        [DataMember]
        public ConfirmationState State { get; set; }

        [Alias ("NOTE")]
        [DataMember]
        public string Note { get; set; }

        [Alias ("CONFIRMED_BY")]
        [DataMember]
        public string ConfirmedBy { get; set; }

        /// <summary>
        /// DataContextObject is neither written as a column ([Ignore]) nor serialized
        /// ([IgnoreDataMember]). It exists only on the in-memory object and is lost on any round
        /// trip.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public object DataContextObject { get; set; }
    }
}

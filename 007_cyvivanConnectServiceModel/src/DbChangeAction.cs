using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Numbering skips 1: none is 0, insert 2, inserted 3, update 4, then updated 5, delete 6 and
    /// deleted 7.
    /// </summary>
    [DataContract]
    public enum DbChangeAction {
        [EnumMember]
        none,
        [EnumMember]
        insert = 2,
        [EnumMember]
        inserted = 3,
        [EnumMember]
        update = 4,
        [EnumMember]
        updated,
        [EnumMember]
        delete,
        [EnumMember]
        deleted,
        /// <summary>
        /// Removes the image from its owner; without image data it becomes a delete.
        /// </summary>
        [EnumMember]
        RemoveOwnerRelation,
        /// <summary>
        /// Replaces the image data; unlike update it needs data.
        /// </summary>
        [EnumMember]
        BlobUpdate,
        [EnumMember]
        MarkForAnonymization,
        /// <summary>
        /// A read-only person that was not written.
        /// </summary>
        [EnumMember]
        Read,
    }
}

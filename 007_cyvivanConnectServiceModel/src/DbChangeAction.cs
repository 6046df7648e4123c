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
    }
}

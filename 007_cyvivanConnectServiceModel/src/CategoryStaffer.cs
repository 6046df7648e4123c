/*
 * Serializable record of one staff member assigned to a category, with name, initials, email and
 * phone, plus a SortIndex that satisfies IHasSortIndex. Because of DataContract, only DataMember
 * properties are serialized, and every property here is marked.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class CategoryStaffer : IHasSortIndex
    {
        [DataMember]
        [ApiMember(Name = "Id", IsRequired = true, Description = "Id", DataType = "string")]
        public string Id { get; set; }

        [DataMember]
        [ApiMember(Name = "CategoryId", IsRequired = true, Description = "Id of Category", DataType = "string")]
        public string CategoryId { get; set; }

        /// <summary>
        /// Integer order key used through IHasSortIndex; nothing here checks its range, so
        /// duplicates and negative values are accepted as given.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "SortIndex", IsRequired = true, Description = "Sort by", DataType = "int")]
        public int SortIndex { get; set; }

        [DataMember]
        [ApiMember(Name = "Initials", IsRequired = false, Description = "Inititials of staffer", DataType = "string")]
        public string Initials { get; set; }

        [DataMember]
        [ApiMember(Name = "LastName", IsRequired = true, Description = "Last name", DataType = "string")]
        public string LastName { get; set; }

        [DataMember]
        [ApiMember(Name = "FirstName", IsRequired = true, Description = "First name", DataType = "string")]
        public string FirstName { get; set; }

        [DataMember]
        [ApiMember(Name = "Email", IsRequired = true, Description = "Email", DataType = "string")]
        public string Email { get; set; }

        [DataMember]
        [ApiMember(Name = "Phone", IsRequired = true, Description = "Phone", DataType = "string")]
        public string Phone { get; set; }

    }
}

/*
 * Data contract for an optional bookable item with title, description, note, pick limits, quantity
 * and both regular and reduced fees. The fee group and template ids are serialized with it. The
 * computed TotalFee is excluded from serialization by IgnoreDataMember and from OrmLite mapping by
 * Ignore.
 */
using System.Runtime.Serialization;
using ServiceStack.DataAnnotations;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class OptionalItem
    {
        [DataMember]
        [ApiMember(Name = "Id", IsRequired = true, Description = "Id",
           DataType = "string")]
        public string Id { get; set; }

        [DataMember]
        public string FeeGroupName
        {
            get; set;
        }

        [DataMember]
        public string FeeTemplateId
        {
            get; set;
        }

        [DataMember]
        [ApiMember(Name = "Title", IsRequired = false, Description = "Title of this item",
        DataType = "string")]
        public string Title { get; set; }


        [DataMember]
        [ApiMember(Name = "Description", IsRequired = false, Description = "Detailed Description",
        DataType = "string")]
        public string Description { get; set; }


        [DataMember]
        [ApiMember(Name = "Note", IsRequired = false, Description = "Note",
        DataType = "string")]
        public string Note { get; set; }




        /// <summary>
        /// Pick limits are nullable, and nothing here checks them against Quantity or against each
        /// other.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "PickMin", IsRequired = false, Description = "How many items should be picked at least",
        DataType = "int")]
        public int? PickMin { get; set; }


        [DataMember]
        [ApiMember(Name = "PickMax", IsRequired = false, Description = "How many items can be picked at the most",
        DataType = "int")]
        public int? PickMax { get; set; }


        /// <summary>
        /// Not nullable, so an unset quantity is 0 and TotalFee then comes out as 0 as well.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Quantity", IsRequired = false, Description = "Quantity of items",
        DataType = "int")]
        public int Quantity { get; set; }

        [DataMember]
        [ApiMember(Name = "RegularFee", IsRequired = false, Description = "RegularFee",
        DataType = "double?")]
        public decimal? RegularFee { get; set; }

        [DataMember]
        [ApiMember(Name = "ReducedFee", IsRequired = false, Description = "ReducedFee",
        DataType = "double?")]
        public decimal? ReducedFee { get; set; }

        /// <summary>
        /// Uses RegularFee only, never ReducedFee: RegularFee 12.50 with Quantity 3 gives 37.50,
        /// and a null RegularFee gives 0 instead of null, so the result is never null.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public decimal? TotalFee => (RegularFee.HasValue ? RegularFee * Quantity : 0);
    }
}

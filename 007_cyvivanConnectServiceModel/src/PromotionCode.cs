/*
 * Data contract tying one promotion code value to its promotion, carrying the code's own id
 * together with the promotion's id and name.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Known promotion code
    /// </summary>
    [DataContract]
    public class PromotionCode
    {
        [DataMember]
        [ApiMember(Name = "CodeId", IsRequired = true, Description = "Id of promotion code in local database", DataType = "long")]
        public long CodeId { get; set; }
                
        [DataMember]
        [ApiMember(Name = "Code", IsRequired = true, Description = "value of promotion code", DataType = "string")]
        public string Code { get; set; }

		/// <summary>
		/// Matches the long type of Promotion.Id, the promotion definition this code belongs to.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "PromotionId", IsRequired = true, Description = "id of promotion definition in local database", DataType = "long")]
		public long PromotionId { get; set; }

		/// <summary>
		/// Lets the code be shown with its promotion's name from this object alone.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "PromotionName", IsRequired = true, Description = "name of promotion", DataType = "string")]
		public string PromotionName { get; set; }
    }
}

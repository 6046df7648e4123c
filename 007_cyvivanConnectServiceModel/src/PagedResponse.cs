using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack; 

namespace cyvivan.Connect.ServiceModel
{ 
    /// <summary>
    /// Generic implementation of a paged ResponseBase. This class can be zserialized and used as ResponseBase response in a ServiceStack Service.
    /// </summary>
    /// <typeparam name="T">
    /// Type of class which details Service should lookup and return.
    /// </typeparam>
    [DataContract]
    public class PagedResponse<T> : ResponseBase
    {
        /// <summary>
        /// Number of total elements in DB which fit to the given request.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "TotalElements", IsRequired = true, Description = "Number of total elements", DataType = "int")]
        public int TotalElements { get; set; }
                
        /// <summary>
        /// Number of elements given in this response.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Elements", IsRequired = true, Description = "Number of elements in current page", DataType = "int")]
        public int Elements { get; set; }

        /// <summary>
        /// Size of requested page.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "PageSize", IsRequired = true, Description = "Page size", DataType = "int")]
        public int PageSize { get; set; }
        
        /// <summary>
        /// Number of requested page.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "PageNumber", IsRequired = true, Description = "Page number", DataType = "int")]
        public int PageNumber { get; set; }

        /// <summary>
        /// The elements of current page.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Content", IsRequired = true, Description = "Items", DataType = "List<T>")]
        public List<T> Content { get; set; }
    }
}

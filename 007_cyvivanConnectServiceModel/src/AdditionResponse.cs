using System;
using System.Runtime.Serialization;
using ServiceStack.DataAnnotations;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Result is an int like A and B, so a sum outside Int32 range, such as int.MaxValue + 1,
    /// cannot be represented.
    /// </summary>
    [DataContract]
    public class AdditionResponse : ResponseBase
    {
        [DataMember]
        public Guid Guid { get; set; }

        /// <summary>
        /// Gets or sets the response.
        /// </summary>
        /// <value>result of addition A+B</value>
        [DataMember]
        public int Result { get; set; }

        [DataMember]
        public string Message { get; set; }
    }
}

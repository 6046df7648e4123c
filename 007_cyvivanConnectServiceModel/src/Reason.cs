/*
 * A ServiceStack ResponseError extended with an optional priority.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class Reason : ResponseError    {

        /// <summary>
        /// EmitDefaultValue=false leaves Priority out of the output when it is null.
        /// </summary>
        [DataMember(IsRequired=false, EmitDefaultValue=false, Order=4)]
        public int? Priority { get; set; }

        public override string ToString()
        {
            return String.Format("{0}-{1}-{2}", Priority, ErrorCode, Message);
        }

    }

}

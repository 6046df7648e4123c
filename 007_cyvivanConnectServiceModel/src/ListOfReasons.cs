/*
 * An error code together with its list of Reason entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class ListOfReasons
    {
        [DataMember]
        public string ErrorCode { get; set; }

        [DataMember]
        public List<Reason> Reasons { get; set; }



        /// <summary>
        /// Combines the ErrorCode hash, with null treated as String.Empty, and the Reasons hash as
        /// (17*23 + codeHash)*23 + reasonsHash.
        /// </summary>
        public override int GetHashCode()
        {
            return (
                (
                    17 * 23 + (
                        ErrorCode ?? String.Empty
                    ).GetHashCode()
                ) * 23 + Reasons.ComputeHashCode()
            );
        }


    }
}

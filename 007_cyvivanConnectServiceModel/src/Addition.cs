using System;
using System.Runtime.Serialization;
using ServiceStack.DataAnnotations;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// The second route takes A, B and Index from the path. Wait and CauseError, though marked
    /// required, must then come from the query or body.
    /// </summary>
    [Route("/test/addition")]
    [Route("/test/addition/{A}/{B}/{Index}")]
    [DataContract]
    [Api("Perform simple addition for testing purposes")]
    [MqRequest("maintenance", false, 15000, 5)]
    public class Addition : RequestBase<AdditionResponse>
    {
        /// <summary>
        /// Guid has no ApiMember, so it is left out of the generated API docs. AdditionResponse
        /// declares a Guid of the same name and type.
        /// </summary>
        [DataMember]
        public Guid Guid { get; set; }

        ///<summary>
        /// Index
        ///</summary>
        [DataMember]
        [ApiMember(Name = "Index", IsRequired = false, Description = "Index", DataType = "Integer")]
        public int Index { set; get; }


        /// <summary>
        /// Gets or sets the a.
        /// </summary>
        /// <value>first summand</value>
        [DataMember]
        [ApiMember(Name = "A", IsRequired = true, Description = "first summand", DataType = "Integer")]
        public int A { get; set; }

        /// <summary>
        /// Gets or sets the b.
        /// </summary>
        /// <value>second summand</value>
        [DataMember]
        [ApiMember(Name = "B", IsRequired = true, Description = "second summand", DataType = "Integer")]
        public int B { get; set; }


        /// <summary>
        /// Gets or sets the wait.
        /// </summary>
        /// <value>Waiting period in ms: simulate costly computation</value>
        [DataMember]
        [ApiMember(Name = "Wait", IsRequired = true, Description = "Waiting period in ms: simulate costly computation", DataType = "Integer")]
        public int Wait { get; set; }

        /// <summary>
        /// Gets or sets whether an error is caused.
        /// </summary>
        /// <value>if true, throws error during processing</value>
        [DataMember]
        [ApiMember(Name = "CauseError", IsRequired = true, Description = "if true, throws error during processing", DataType = "Integer")]
        public bool CauseError { get; set; }


        /// <summary>
        /// Gets or sets a test message.
        /// </summary>
        /// <value>Test-Message</value>
        [DataMember]
        [ApiMember(Name = "Message", IsRequired = false, Description = "Test-Message", DataType = "string")]
        public string Message { get; set; }
    }
}

using System;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    ///  This class contains information about requests to evaluate and requests for clean up requests.
    /// </summary>
    [Alias(TABLE_NAME)]
    public class SqlGenericMessage : IHasId<Int32>
    {
        public SqlGenericMessage() { }
        /// <summary>
        /// The table and sequence names are constants so that the Alias and Sequence attributes and
        /// any hand-written SQL use the same text. Success has no Alias, so its column name is the
        /// property name. ProcessedAt stays null until the job is processed. Both timestamps are
        /// UTC.
        /// </summary>
        public const string TABLE_NAME = "ITEM_JOBS_GENERIC";

        public const string ORACLE_PK_SEQUENCE_NAME = "ITEM_JOBS_GENERIC_ID_GEN";
        /// <summary>
        /// Primaryy key
        /// </summary>
        [AutoIncrement, Sequence(ORACLE_PK_SEQUENCE_NAME)]
        public Int32 Id { get; set; }

        /// <summary>
        /// The type of request to process
        /// </summary>
        [Alias("REQUEST_TYPE")]
        public Type RequestType { get; set; }

        /// <summary>
        /// The serialized request xml
        /// </summary>
        [Alias("REQUEST_XML")]
        public string Request { get; set; }

        /// <summary>
        /// Flag indicates if processing should be retried.
        /// </summary>
        [Alias("ALLOW_RETRIALS")]
        public Boolean AllowRetrials { get; set; }

        /// <summary>
        /// Indicates processing success.
        /// </summary>
        public Boolean Success { get; set; }

        /// <summary>
        /// The timestamp (UTC) the request was processed.
        /// </summary>
        [Alias("PROCESSED_AT")]
        public DateTime? ProcessedAt { get; set; }

        /// <summary>
        /// The response xml.
        /// </summary>
        [Alias("RESPONSE_XML")]
        public string Response { get; set; }


        /// <summary>
        /// The timestamp (UTC) the request wa created.
        /// </summary>
        [Alias("CREATED_AT")]
        public DateTime CreatedAt { get; set; }
    }
}

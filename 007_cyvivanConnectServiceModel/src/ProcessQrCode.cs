/*
 * Request that also carries ServiceStack.DataAnnotations table mapping: [Alias] names its table
 * ITEM_QRCODES, Id auto-increments, and the request returns nothing. FolderPath, FileName and
 * Content describe the code, and ProcessedAt, Success and Status record the outcome.
 * [IgnoreDataMember] together with [Ignore] keeps DueDate and IsLastAttempt out of both the
 * serialized payload and the table columns.
 */
#region

using System;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;
using cyvivan.Connect.Model;

#endregion

namespace cyvivan.Connect.ServiceModel
{
    [Route("/admin/qrcode/process")]
    [DataContract]
    [MqRequest(Typecast.Etc)]
    [Alias("ITEM_QRCODES")]
    public class ProcessQrCode : IReturnVoid, IHasId<int>, IHasDueDate
    {
        /// <summary>
        /// With [AutoIncrement] the database assigns Id when a new row is inserted.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Id", DataType = "int", Description = "Qrcode ID", IsRequired = true)]
        [AutoIncrement]
        public int Id { get; set; }

        [DataMember]
        [ApiMember(Name = "FolderPath", DataType = "string", Description = "FolderPath", IsRequired = true)]
        public string FolderPath { get; set; }

        [DataMember]
        [ApiMember(Name = "FileName", DataType = "string", Description = "FileName", IsRequired = true)]
        public string FileName { get; set; }

        [DataMember]
        [ApiMember(Name = "Content", DataType = "string", Description = "Content of qr code", IsRequired = true)]
        public string Content { get; set; }

        [DataMember]
        [ApiMember(Name = "ProcessedAt", DataType = "DateTime?", Description = "This qrcode was processed at this time.", IsRequired = true)]
        public DateTime? ProcessedAt { get; set; }

        [DataMember]
        [ApiMember(Name = "Success", DataType = "bool?", Description = "Has qrcode been processed successfully?", IsRequired = true)]
        public bool? Success { get; set; }

        [DataMember]
        [ApiMember(Name = "Status", DataType = "string", Description = "Status of processing", IsRequired = true)]
        public string Status { get; set; }

        /// <inheritdoc />
        [IgnoreDataMember]
        [Ignore]
        public DateTime? DueDate { get; set; }

        /// <inheritdoc />
        [IgnoreDataMember]
        [Ignore]
        public bool? IsLastAttempt { get; set; }
    }
}

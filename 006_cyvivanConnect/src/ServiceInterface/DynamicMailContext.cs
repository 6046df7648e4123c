using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface;

/// <summary>
/// Mail context of bulk and dynamic mails: the values of one row of a bulk SQL template in Data
/// (templates read them as $Data.Name), with the course and the entity the row is about.
/// </summary>
[DataContract]
public class DynamicMailContext : MailContextBase
{
    [DataMember]
    public Dictionary<string, object> Data { get; set; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Id of the entity (e.g. the person) the mail is about; archived mails are filed there.
    /// </summary>
    [DataMember]
    public long DataContextId { get; set; }

    [DataMember]
    public CourseDetails Course { get; set; }

    /// <summary>
    /// Header and note of the archive entry instead of the subject and a standard note.
    /// </summary>
    [DataMember]
    public string ArchiveMailCustomHeader { get; set; }

    [DataMember]
    public string ArchiveMailCustomNote { get; set; }

    /// <summary>
    /// Id of the app message (MVHSAPPMESSAGE) whose send status is written back.
    /// </summary>
    [DataMember]
    public long GarnezoAppMessageId { get; set; }

    /// <summary>
    /// Skips the plug-in's post-processing (protocol entries, archive) after sending.
    /// </summary>
    [DataMember]
    public bool NoPostProcessing { get; set; }
}

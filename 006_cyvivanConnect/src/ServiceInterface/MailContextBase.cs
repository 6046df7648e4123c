/*
 * Base for mail contexts. Only the recipient, message id and session are serialized. Institution,
 * internal flag, settings, tenant and transient dynamic data are marked IgnoreDataMember, so they
 * are not carried over when a context is serialized.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Runtime.Serialization;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface;

[DataContract]
public abstract class MailContextBase : IMailContext, IHasDynamicData
{
    [DataMember]
    public string MailTo { get; set; }

    [DataMember]
    public int MessageId { get; set; }

    [DataMember]
    public SessionSummary Session { get; set; }

    [IgnoreDataMember]
    public Institution Institution { get; set; }

    [IgnoreDataMember]
    public bool Internal { get; set; }

    [IgnoreDataMember]
    public MailSettings Settings { get; set; }

    [IgnoreDataMember]
    public TenantMapping Tenant { get; set; }

    [IgnoreDataMember]
    public IDictionary<string, object> DynamicDataTransient { get; set; }
}

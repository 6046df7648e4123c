/*
 * Bundles what a mail send needs: recipient, message id, session summary, tenant, institution, an
 * internal flag and mail settings.
 */
namespace cyvivan.Connect.ServiceModel;

public interface IMailContext
{
    string MailTo { get; set; }
    int MessageId { get; set; }
    SessionSummary Session { get; set; }
    TenantMapping Tenant { get; set; }
    Institution Institution { get; set; }
    bool Internal { get; set; }
    MailSettings Settings { get; set; }
}

/*
 * Two modes for an order attachment log, Attach (0) and Info (1), without data contract
 * attributes.
 */
namespace cyvivan.Connect.ServiceModel
{
    public enum OrderAttachmentLogMode
    {
        Attach,
        Info
    }
}

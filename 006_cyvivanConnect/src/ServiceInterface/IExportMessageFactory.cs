/*
 * Declares a factory whose single method creates IExportMessageProducer instances.
 */
namespace cyvivan.Connect.ServiceInterface
{
    public interface IExportMessageFactory
    {
        IExportMessageProducer CreateProducer();
    }
}

/*
 * Processes one parsed QR code against a database context.
 */
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IQrCodeProcessor
    {
        void Process(IOrmLiteDbContext dbContext, ParsedQRCode parsedQRCode);
    }
}

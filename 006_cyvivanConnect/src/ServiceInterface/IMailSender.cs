/*
 * Sends one email message and can also save a copy of it to disk.
 */
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IMailSender
    {
        void Send(EmailMessage message, bool saveCopyToDisk);
    }
}

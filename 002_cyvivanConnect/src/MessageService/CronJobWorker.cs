/*
 * Polling worker named "CronJob" that passes the cron repository, the message handler and 15000 to
 * PollingWorkerBase.
 */
using ServiceStack.Messaging;
using cyvivan.Connect.ServiceInterface;


namespace cyvivan.Connect.MessageService
{
    public class CronJobWorker : PollingWorkerBase
    {
        public override string Name => "CronJob";

        public CronJobWorker(CronJobRepository messageClient, IMessageHandler<IMessage> messageHandler)
            : base(messageClient, messageHandler, 15000)
        {
        }
    }
}

/*
 * Declares a source of ServiceStack IMessage values for a worker. It fetches messages under a
 * cancellation token, sends a response when CanSendResponse allows it, decides whether to retry,
 * and acknowledges or rejects each message.
 */
using ServiceStack.Messaging;
using System.Collections.Generic;
using System.Threading;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IMessageClient<TMessage> where TMessage : IMessage
    {
        IEnumerable<TMessage> GetMessages(CancellationToken token);
        bool CanSendResponse(TMessage request, object response);
        void SendResponse(TMessage request, object response);
        bool AllowRetrials(TMessage request);
        void Ack(TMessage message);
        void Nack(TMessage message);
    }
}

/*
 * Handles a message by passing it to ServiceStack's service controller, which runs the service for
 * the request's type and returns the result.
 */
using ServiceStack;
using ServiceStack.Messaging;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.MessageService
{
    public class DefaultMessageHandler<TMessage>
        : IMessageHandler<TMessage> where TMessage : IMessage
    {
        public object ProcessMessage(TMessage request)
        {
            return HostContext.ServiceController.ExecuteMessage(request);
        }
    }
}

/*
 * Processes one ServiceStack message and returns a response object for it.
 */
using ServiceStack.Messaging;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IMessageHandler<TMessage> where TMessage : IMessage
    {
        object ProcessMessage(TMessage request);        
    }
}

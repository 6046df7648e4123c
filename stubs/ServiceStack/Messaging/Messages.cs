// Stand-in for ServiceStack (ServiceStack.Interfaces, ServiceStack.Messaging): the message types
// that the project's MQ and SQL queue workers pass to ServiceController.ExecuteMessage.
using System;
using ServiceStack.Model;

namespace ServiceStack.Messaging
{
    public interface IMessage : IHasId<Guid>
    {
        DateTime CreatedDate { get; }
        long Priority { get; set; }
        int RetryAttempts { get; set; }
        Guid? ReplyId { get; set; }
        string ReplyTo { get; set; }
        int Options { get; set; }
        ResponseStatus Error { get; set; }
        string Tag { get; set; }
        object Body { get; set; }
    }

    public interface IMessage<T> : IMessage
    {
        T GetBody();
    }

    public class Message : IMessage
    {
        public Message()
        {
            Id = Guid.NewGuid();
            CreatedDate = DateTime.UtcNow;
        }

        public Guid Id { get; set; }
        public DateTime CreatedDate { get; set; }
        public long Priority { get; set; }
        public int RetryAttempts { get; set; }
        public Guid? ReplyId { get; set; }
        public string ReplyTo { get; set; }
        public int Options { get; set; }
        public ResponseStatus Error { get; set; }
        public string Tag { get; set; }
        public object Body { get; set; }
    }

    public class Message<T> : Message, IMessage<T>
    {
        public Message() { }

        public Message(T body)
        {
            Body = body;
        }

        public T GetBody() => (T)Body;
    }

    public interface IMessageProducer
    {
        void Publish<T>(T messageBody);
    }

    /// <summary>A client of a message queue server.</summary>
    public interface IMessageQueueClient : IMessageProducer
    {
        /// <summary>Waits for the next message of the queue; null when timeOut passes first.</summary>
        IMessage<T> Get<T>(string queueName, TimeSpan? timeOut = null);
        void Ack(IMessage message);
        /// <summary>A new queue name of the client's own, for one call's reply.</summary>
        string GetTempQueueName();
    }

    /// <summary>The queue names of a message type: mq:{TypeName}.inq.</summary>
    public static class QueueNames<T>
    {
        public static readonly string In = "mq:" + typeof(T).Name + ".inq";
    }
}

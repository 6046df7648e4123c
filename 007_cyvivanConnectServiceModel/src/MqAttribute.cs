using System;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.ServiceModel
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MqRequestAttribute : Attribute
    {
        public string Queue { get; private set; }
        public bool Durable { get; private set; }
        public int Ttl { get; private set; }

        public ushort PrefetchCount { get; set; }

        /// <summary>
        /// The queue name encodes every non-default option, so a durable queue with a TTL of 60 and
        /// prefetch 10 is named requests-D-TTL60-FETCH10. Changing any default renames the queues,
        /// so existing queues no longer match. A ttl of zero or less adds no suffix.
        /// </summary>
        public MqRequestAttribute(string queue = "requests", bool durable = false, int ttl = 0, ushort prefetchCount = 5)
        {
            Durable = durable;
            Ttl = ttl;
            PrefetchCount = prefetchCount;

            Queue = queue;
            if (durable)
            {
                Queue += "-D";
            }

            if (ttl > 0)
            {
                Queue += $"-TTL{ttl}";
            }

            if (prefetchCount != 5)
            {
                Queue += $"-FETCH{prefetchCount}";
            }

        }
    }

    [Alias("ITEM_JOBS")]
    public class SqlMessageQueueItem
    {
        [AutoIncrement]
        public int Id { get; set; }

        
        public Guid? ProcessedBy { get; set; }


        public Guid MessageId { get; set; }


        public bool Fetched { get; set; }


        public bool Acked { get; set; }


        public DateTime? CreatedDate { get; set; }


        public DateTime? DueDate { get; set; }


        /// <summary>
        /// Stored as a Type, so how it persists depends on the ORM's mapping of Type columns.
        /// </summary>
        public Type ContentType { get; set; }


        public int? Attempts { get; set; }

        public int ContentId { get; set; }

        public int WS_InstanceId { get; set; }

        public byte? Priority { get; set; }
    }

}

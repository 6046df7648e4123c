/*
 * MqRequestAttribute tags request classes with a message queue and its options: durability,
 * time-to-live and prefetch count. The Queue property folds those options into one queue name. The
 * enums and ChannelNames feed queue names and prefetch counts into its constructors.
 * SqlMessageQueueItem is an OrmLite row type for queued jobs stored in the ITEM_JOBS table.
 */
using System;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.ServiceModel
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MqRequestAttribute : Attribute
    {
        private string queueName;

        public bool Durable { get; private set; }
        public int Ttl { get; private set; }

        public ushort PrefetchCount { get; set; }

        /// <summary>The queue name and its options in the forms that newer DTOs name them.</summary>
        public string RoutingKey { get { return queueName; } set { queueName = value; } }
        /// <summary>
        /// These aliases share storage with the primary properties. SingleUse reads and writes
        /// Durable, Timeout maps to Ttl, and Priority maps to PrefetchCount through a cast to
        /// ushort.
        /// </summary>
        public bool SingleUse { get { return Durable; } set { Durable = value; } }
        public int Timeout { get { return Ttl; } set { Ttl = value; } }
        public int Priority { get { return PrefetchCount; } set { PrefetchCount = (ushort)value; } }

        /// <summary>
        /// The other constructors all chain here, so a default prefetch of 5 applies whenever none
        /// is given.
        /// </summary>
        public MqRequestAttribute(string queue = "requests", bool durable = false, int ttl = 0, ushort prefetchCount = 5)
        {
            Durable = durable;
            Ttl = ttl;
            PrefetchCount = prefetchCount;

            queueName = queue;
        }

        /// <summary>
        /// The enum value becomes the prefetch count: PriorityClass.Regular gives 1, and MedHigh
        /// gives 5, which is the default.
        /// </summary>
        public MqRequestAttribute(string queue, bool durable, int ttl, PriorityClass priority)
            : this(queue, durable, ttl, (ushort)priority)
        {
        }

        /// <summary>
        /// The queue name is the enum name in lower case, with all other options at their defaults.
        /// For example, Typecast.Lecturer gives queue "lecturer".
        /// </summary>
        public MqRequestAttribute(Typecast typecast)
            : this(typecast.ToString().ToLowerInvariant())
        {
        }

        /// <summary>
        /// A one-way channel is durable like the other one-way queues; the expiry is the queue's TTL.
        /// </summary>
        public MqRequestAttribute(string channel, bool oneWay, bool allowRetry = false, int maxRetries = 0, int expiry = 0)
            : this(channel, oneWay, expiry)
        {
        }

        /// <summary>
        /// Builds the name by appending suffixes in a fixed order. "-D" is added when durable,
        /// "-TTL{n}" only when Ttl is above 0, and "-FETCH{n}" only when the prefetch count differs
        /// from 5. For example, queue "order", durable, ttl 30, prefetch 1 yields
        /// "order-D-TTL30-FETCH1"; defaults yield just "order".
        /// </summary>
        public string Queue
        {
            get
            {
                var queue = queueName;
                if (Durable)
                {
                    queue += "-D";
                }

                if (Ttl > 0)
                {
                    queue += $"-TTL{Ttl}";
                }

                if (PrefetchCount != 5)
                {
                    queue += $"-FETCH{PrefetchCount}";
                }

                return queue;
            }
        }
    }

    /// <summary>The queue of a request by the kind of account it serves.</summary>
    public enum Typecast
    {
        User,
        Lecturer,
        Etc
    }

    /// <summary>Prefetch counts of the queues by priority.</summary>
    public enum PriorityClass : ushort
    {
        Regular = 1,
        MedHigh = 5
    }

    public static class ChannelNames
    {
        public const string Order = "order";
        public const string OrderOneway = "order_oneway";
        public const string Maintenance = "maintenance";
        public const string CourseAdditional = "course_additional";
    }

    /// <summary>
    /// The Alias maps this class to the ITEM_JOBS table, and AutoIncrement lets the database assign
    /// Id on insert.
    /// </summary>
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


        public Type ContentType { get; set; }


        public int? Attempts { get; set; }

        public int ContentId { get; set; }

        public int WS_InstanceId { get; set; }

        public byte? Priority { get; set; }
    }

}

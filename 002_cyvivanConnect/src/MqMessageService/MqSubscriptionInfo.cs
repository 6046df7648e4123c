/*
 * Settings for one request queue, filled by RegisterRequestsFromAssembly. Namespace and
 * AssemblyName let ResolveRequestType turn a routing key into a type, and DefaultResponseQueue is
 * the reply target when a message has no reply_to.
 */
using System.Collections.Generic;

namespace cyvivan.Connect.MqMessageService
{
    public class MqSubscriptionInfo
    {
        public string RequestQueue { get; set; }
        public bool RequestDurable { get; set; }
        public int RequestTtl { get; set; }
        public ushort PrefetchCount { get; set; }
        public string DefaultResponseQueue { get; set; }
        public string Exchange { get; set; }

        public List<string> DirectBindings { get; set; }
        public string Namespace { get; set; }
        public string AssemblyName { get; set; }
        public bool Disabled { get; set; }

        public override string ToString()
        {
            return $"Mq-Subscription: {RequestQueue}-{(RequestDurable?1:0)}-{RequestTtl}";
        }
    }
}

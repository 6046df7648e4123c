/*
 * Builds RabbitMQ subscriptions from the exported types in TModel's assembly that carry
 * MqRequestAttribute, with one subscription for each distinct Queue value. Each subscription
 * copies the exchange and assembly data from the default subscription. It binds one routing key
 * per request type, in the form that ServiceStackMqRequestHandler parses to recover the type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.MqMessageService
{
    public static class MqBusConfigurationExtensions
    {
        public static void RegisterRequestsFromAssembly<TModel>(this MqBusConfiguration busConfig, RabbitMqConfig mqConfig)
        {
            var asm = typeof(TModel).Assembly;
            busConfig.DefaultSubscription.AssemblyName = asm.FullName;
            // The assembly's simple name becomes the namespace, so ResolveRequestType only finds
            // request types whose namespace is that name.
            busConfig.DefaultSubscription.Namespace = asm.GetName().Name;
            if (busConfig.Subscriptions == null)
                busConfig.Subscriptions = new List<MqSubscriptionInfo>();

            foreach (var grp in asm.GetExportedTypes()
                .Where(t => t.HasAttribute<MqRequestAttribute>())
                .Select(t => Tuple.Create(t, t.FirstAttribute<MqRequestAttribute>())).
                GroupBy(x => x.Item2.Queue))
            {
                // A null or empty Queue uses the default request and response queues; otherwise
                // "orders" gives "orders.req" and "orders.resp". Durable, Ttl and PrefetchCount
                // are taken from the first type in the group only.
                var subscription = new MqSubscriptionInfo
                {
                    AssemblyName = busConfig.DefaultSubscription.AssemblyName,
                    DefaultResponseQueue = String.IsNullOrEmpty(grp.Key) ? busConfig.DefaultSubscription.DefaultResponseQueue : grp.Key + ".resp",
                    Exchange = busConfig.DefaultSubscription.Exchange,
                    Namespace = busConfig.DefaultSubscription.Namespace,
                    RequestQueue = String.IsNullOrEmpty(grp.Key) ? busConfig.DefaultSubscription.RequestQueue : grp.Key + ".req",
                    RequestDurable = grp.First().Item2.Durable,
                    RequestTtl = grp.First().Item2.Ttl,
                    PrefetchCount = grp.First().Item2.PrefetchCount,
                    DirectBindings = new List<string>()
                };
                foreach (var reqTypeInfo in grp)
                {
                    subscription.DirectBindings.Add("mq:{0}.inq".Fmt(reqTypeInfo.Item1.Name));
                }
                if (mqConfig.DisableOneWayQueues)
                {
                    // A single type whose name contains "oneway" disables the subscription for the
                    // whole group.
                    if (grp.Any(reqTypeInfo => reqTypeInfo.Item1.Name.IndexOf("oneway", StringComparison.CurrentCultureIgnoreCase) > -1))
                    {
                        subscription.Disabled = true;
                    }
                }
                // Subscriptions are appended, so calling this twice adds duplicates.
                busConfig.Subscriptions.Add(subscription);
            }
        }
    }
}

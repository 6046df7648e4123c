/*
 * Holds the settings for a RabbitMQ message bus: a connection factory, default request and
 * response queue names, a list of subscriptions, a default subscription and a request handler. The
 * queue name fields and the default subscription start with the same queue names but are stored
 * separately, so setting DefaultRequestQueue or DefaultResponseQueue does not change
 * DefaultSubscription.
 */
using RabbitMQ.Client;
using ServiceStack;
using System.Collections.Generic;

namespace cyvivan.Connect.MqMessageService
{
	public class MqBusConfiguration 
	{
		private string _defaultRequestQueue = "all_requests";
		private string _defaultResponseQueue = "all_responses";

		/// <summary>
		/// Exchange, durability, TTL, prefetch count and an empty DirectBindings list are preset
		/// here. Replacing DefaultSubscription discards all of these values together.
		/// </summary>
		private MqSubscriptionInfo _defaultSubscription = new()
		{
			DefaultResponseQueue = "all_responses",
			Exchange = "mx.servicestack",
			RequestDurable = false,
			RequestQueue = "all_requests",
			RequestTtl = 15000,
			PrefetchCount = 5,
			DirectBindings = new(),
		};

		public ConnectionFactory ConnectionFactory { get; set; }

        public string DefaultRequestQueue
        {
			get => _defaultRequestQueue;
			set => _defaultRequestQueue = value;
		}

		public string DefaultResponseQueue
		{
			get => _defaultResponseQueue;
			set => _defaultResponseQueue = value;
		}

		public List<MqSubscriptionInfo> Subscriptions { get; set; }

		public MqSubscriptionInfo DefaultSubscription 
		{ 
			get => _defaultSubscription;
			set => _defaultSubscription = value; 
		}

		public IMqRequestHandler RequestHandler { get; set; }
	}
}

using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Class representing a notification for a browser on this plattform.
    /// </summary>
    public class PushNotificationPayload
    {
        /// <summary>
		/// The content of the Notification.
        /// </summary>
        public PushNotificationOptions Notification { get; set; }
    }

    /// <summary>
	/// The _mandatory_ content of a notification <br/>
	/// Most properties can be set directly in the JS
    /// </summary>
	[DataContract]
    public class PushNotificationOptions
    {
		/// <summary>
		/// The title of the notification.<br/>
		/// Equivalent to JS notification.title
		/// </summary>
		[DataMember(Order = 0)]
		public string Title { get; set; }

		/// <summary>
		/// The application data of the notification<br/>
		/// Equivalent to JS notification.data
		/// </summary>
		[DataMember(Order = 1)]
		public PushNotificationData Data { get; set; }

		/// <summary>
		/// The content of the notification<br/>
		/// Equivalent to JS notification.body
		/// </summary>
		[DataMember(Order = 2)]
		public string Body { get; set; }

		/// <summary>
		/// The url of an icon file.<br/>
		/// Equivalent to JS notification.icon
		/// </summary>
		[DataMember(Order = 3)]
		public string Icon { get; set; }

		/// <summary>
		///  A string representing an identifying tag for the notification.<br/>
		///  Equivalent to JS notification.tag
		/// </summary>
		[DataMember(Order = 4)]
		public string Tag { get; set; }

		/// <summary>
		/// Represents an array of vibration pattern values<br/>
		/// Equivalent to JS notification.vibrate
		/// </summary>
		[DataMember(Order = 5)]
		public int[] Vibrate { get; set; }

		/// <summary>
		/// The timestamp, if defined, is the time that the Notification was created in milliseconds since UNIX Epoch<br/>
		/// Equivalent to JS notification.timestamp
		/// </summary>
		[DataMember(Order = 6)]
		public long? Timestamp { get; set; }

		/// <summary>
        /// The actions which should be shown to the user in the plattform to act.
        /// </summary>
		[DataMember(Order = 7)]
		public List<PushNotificationAction> Actions { get; set; }

        /// <summary>
        /// Trims only Title and Body; called on the copy in Clone, so the source object keeps its
        /// untrimmed text.
        /// </summary>
        private void Sanitize()
        {
            Title = Title?.Trim();
            Body = Body?.Trim();
        }

        /// <summary>
        /// Create Copy
        /// </summary>
        public PushNotificationOptions Clone()
        {
            // MemberwiseClone copies references, so the reference members are replaced below to
            // keep the copy independent of the source.
            var clone = MemberwiseClone() as PushNotificationOptions;
            clone.Sanitize();

            // A new array, so changing the copy's vibration pattern leaves the source unchanged.
            clone.Vibrate = clone.Vibrate?.ToArray();
            // Each action is copied too; a null list stays null.
            clone.Actions = clone.Actions?.Select(x => x.Clone()).ToList();
            clone.Data = clone.Data?.Clone();

            return clone;
        }
    }


    /// <summary>
    /// Represents an action which should be shown to the user in the plattform to act.
    /// </summary>
    [DataContract]
    public class PushNotificationAction
    {
        /// <summary>
        /// Command which should be executed if user selects this action.
        /// </summary>
        [DataMember(Order = 0)]
        public string Action { get; set; }

        /// <summary>
        /// Visual representation of this action.
        /// </summary>
        [DataMember(Order = 1)]
        public string Title { get; set; }

        /// <summary>
        /// Visual representation of this action.
        /// </summary>
        [DataMember(Order = 2)]
        public string Icon { get; set; }

        /// <summary>
        /// Create Copy
        /// </summary>
        public PushNotificationAction Clone()
            => MemberwiseClone() as PushNotificationAction;
    }

    /// <summary>
    /// Payload for the notification for a browser on this plattform.
    /// </summary>
    [DataContract]
    public class PushNotificationData
    {
        /// <summary>
        /// The url the client should be redirected to after clicking on the notification.
        /// </summary>
        [DataMember(Order = 0)]
        public string Url { get; set; }

        /// <summary>
        /// A Application data number sent with the Push notification.
        /// </summary>
        [DataMember(Order = 1)]
        public string Data1 { get; set; }

        /// <summary>
        /// A Application data string sent with the Push notification.
        /// </summary>
        [DataMember(Order = 2)]
        public string Data2 { get; set; }

        /// <summary>
        /// A Application data string sent with the Push notification.
        /// </summary>
        [DataMember(Order = 3)]
        public string Data3 { get; set; }


        /// <summary>
        /// Create Copy
        /// </summary>
        public PushNotificationData Clone()
            => MemberwiseClone() as PushNotificationData;
    }

    //testdata for proto puushnotifications
    public class TestData
    {
        /// <summary>
        /// Property names and types of this class are its whole contract; it holds no behaviour.
        /// </summary>
        public System.DateTime DateOfArrival { get; set; }
        public int PrimaryKey { get; set; }
        public string Url { get; set; }
    }

    public class PushNotificationIds
    {
        /// <summary>
        /// Shared id fields of a push message and its result, so a result can be matched back to
        /// the message that produced it.
        /// </summary>
        public int MessageId { get; set; }

        /// <summary>
        /// Id of the Subscription to notify
        /// </summary>
        public long SubscriptionId { get; set; }
        
        /// <summary>
        /// Global Id of the user which owns the Subscription
        /// </summary>
        public GlobalId RecipientId { get; set; }
    }

    /// <summary>
    /// Carries the subscription endpoint and keys with the payload, so a sender needs nothing
    /// beyond this object to deliver one notification.
    /// </summary>
    public class PushNotificationMessage : PushNotificationIds
    {
        /// <summary>
        /// The endpoint on the plattform where the PushMessage should be transmitted to.
        /// </summary>
        public string Endpoint { get; set; }

        /// <summary>
        /// ECDH public key on the end user's device
        /// It comes from the client-side as subscription.p256dh
        /// </summary>
        public string PublicKey { get; set; }

        /// <summary>
        /// Authentication secret on the end user's device
        /// It comes from the client-side as subscription.auth
        /// </summary>
        public string Auth { get; set; }

        /// <summary>
        /// The content of the notification.<br/>
        /// Supply a json serializable object with all the data.Essential property for the service to work is notification - Equivalent to JS notification.options
        /// </summary>
        public PushNotificationPayload Payload { get; set; }
    }

    public class PushNotificationResult : PushNotificationIds
    {
        /// <summary>
        /// Outcome for the message identified by the inherited ids, with Message holding any extra
        /// text.
        /// </summary>
        public PushNoticationResult Status { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Stored form of a browser push subscription; the timestamps are nullable because they may not
    /// have happened yet.
    /// </summary>
    [DataContract]
    public class PushSubscription
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public GlobalId UserId { get; set; }

        [DataMember]
        public PushSubscriptionDetails Subscription { get; set; }

        [DataMember]
        public System.DateTime? CreatedAt { get; set; }

        [DataMember]
        public System.DateTime? LastActivityAt { get; set; }

        [DataMember]
        public System.DateTime? LastNotificationAt { get; set; }
    }

    /// <summary>
    /// Shape follows the browser push subscription object, so property names must keep that
    /// mapping.
    /// </summary>
    public class PushSubscriptionDetails
    {
        /// <summary>
        /// the unique endpoint for this push subscriber.
        /// </summary>
        public string Endpoint { get; set; }

        /// <summary>
        /// this is always null and was put there for our convenience until Google Chrome can decide when a subscription should expire..
        /// </summary>
        public System.DateTime? ExpirationTime { get; set; }

        /// <summary>
        /// data required for encryption.
        /// </summary>
        public PushSubscriptionKeys Keys { get; set; }
    }

    /// <summary>
    /// Keys as sent by the browser; P256dh is the device public key used together with Auth to
    /// encrypt the payload.
    /// </summary>
    public class PushSubscriptionKeys
    {
        /// <summary>
        /// Public p255DH key
        /// </summary>
        public string P256dh { get; set; }

        /// <summary>
        /// authentication secret.
        /// </summary>
        public string Auth { get; set; }
    }
}

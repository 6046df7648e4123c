/*
 * Request and response DTOs for reading, saving and deleting a user account's push subscriptions.
 * Each request that implements IHasOwnerId maps OwnerId explicitly to UserAccountId.
 * SetPushSubscriptions sends one PushSubscriptionDetails and gets back one
 * ServiceModel.PushSubscription, GetPushSubscriptions returns the list, and both delete requests
 * carry numeric subscription ids and share one empty response type.
 */
#region

using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using cyvivan.Connect.Model;

#endregion

// ReSharper disable ConvertPropertyToExpressionBody
// ReSharper disable InconsistentNaming

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Derives from RequestBase rather than AuthenticatedRequest and implements no IHasOwnerId, so
    /// it carries only the subscription ids and has no account id property.
    /// </summary>
    [Api("Request to delete pushsub for UserAccount record")]
    [Route("/useraccounts/{UserAccountId}/pushsubscriptions")]
    [DataContract]
    [MqRequest(Typecast.User)]
    public class DeletePushSubscriptions : RequestBase<DeletePushSubscriptionsResponse>
    {
        [DataMember]
        public List<long> SubscriptionIds { get; set; }
    }

    /// <summary>
    /// Owner-bound variant: the same id list plus UserAccountId, on the singular pushsubscription
    /// path.
    /// </summary>
    [Api("Request to delete pushsub for UserAccount record")]
    [Route("/useraccounts/{UserAccountId}/pushsubscription")]
    [DataContract]
    [MqRequest(Typecast.User)]
    public class DeleteUserPushSubscriptions : AuthenticatedRequest<DeletePushSubscriptionsResponse>, IHasOwnerId
    {
        [DataMember]
        public GlobalId UserAccountId { get; set; }

        [DataMember]
        public List<long> SubscriptionIds { get; set; }

        [IgnoreDataMember]
        GlobalId IHasOwnerId.OwnerId
        {
            get { return UserAccountId; }
        }
    }

    [DataContract]
    public class DeletePushSubscriptionsResponse : ResponseBase
    {
    }

    [Api("Request pushsubscriptions for UserAccount record")]
    [Route("/useraccounts/{UserAccountId}/pushsubscriptions")]
    [DataContract]
    [MqRequest(Typecast.User)]
    public class GetPushSubscriptions : AuthenticatedRequest<GetPushSubscriptionsResponse>, IHasOwnerId
    {
        [DataMember]
        public GlobalId UserAccountId { get; set; }

        [IgnoreDataMember]
        GlobalId IHasOwnerId.OwnerId
        {
            get { return UserAccountId; }
        }
    }

    [DataContract]
    public class GetPushSubscriptionsResponse : ResponseBase
    {
        /// <summary>
        /// The response echoes UserAccountId alongside the subscription list.
        /// </summary>
        [DataMember]
        public GlobalId UserAccountId { get; set; }

        /// <summary>
        /// The ServiceModel-qualified name resolves the type inside cyvivan.Connect.ServiceModel,
        /// whatever other namespaces are imported.
        /// </summary>
        [DataMember]
        public List<ServiceModel.PushSubscription> Subscriptions { get; set; }
    }

    /// <summary>
    /// Despite its plural name, this request carries a single Subscription, and its response
    /// returns a single one.
    /// </summary>
    [Api("Request to save pushsubscriptions for UserAccount record")]
    [Route("/useraccounts/{UserAccountId}/pushsubscriptions")]
    [DataContract]
    [MqRequest(Typecast.User)]
    public class SetPushSubscriptions : AuthenticatedRequest<SetPushSubscriptionsResponse>, IHasOwnerId
    {
        [DataMember]
        public GlobalId UserAccountId { get; set; }

        [DataMember]
        public PushSubscriptionDetails Subscription { get; set; }

        [IgnoreDataMember]
        GlobalId IHasOwnerId.OwnerId
        {
            get { return UserAccountId; }
        }
    }

    [DataContract]
    public class SetPushSubscriptionsResponse : ResponseBase
    {
        [DataMember]
        public ServiceModel.PushSubscription Subscription { get; set; }
    }
}

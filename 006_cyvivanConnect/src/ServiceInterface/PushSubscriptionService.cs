/*
 * Stores browser push subscriptions per user and serves requests to list, register and delete
 * them. PUSH_SUBSCRIPTION maps a table row and converts to and from the PushSubscription DTO. The
 * service checks each request, then hands it to an injected repository, whose base class runs
 * OrmLite queries on the request's DbContext connection. A user's GlobalId is split into an
 * integer USER_ID plus a USER_TYPE type code, and MapToDto joins them back through the state's
 * GlobalizeId. Registering an endpoint the user already has only refreshes its activity time; a
 * new endpoint is inserted and then receives a test notification, whose failure is logged rather
 * than thrown.
 */
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    #region Databaloader

    /// <summary>
    /// Row type for the table named by TABLE_NAME; the Id is generated from the named sequence or
    /// by auto-increment.
    /// </summary>
    [DataContract]
    [Alias(TABLE_NAME)]
    public class PUSH_SUBSCRIPTION : IHasId<long>
    {
        public const string TABLE_NAME = "ITEM_PUSH_SUBSCRIPTIONS";
        public const string ORACLE_PK_SEQUENCE_NAME = "ITEM_PUSH_SUB_ID_GEN";

        [AutoIncrement]
        [Alias("ID")]
        [Sequence(ORACLE_PK_SEQUENCE_NAME)]
        public long Id { get; set; }

        /// <summary>
        /// USER_ID and USER_TYPE together identify the owner, and every per-user query filters on
        /// both.
        /// </summary>
        public int? USER_ID { get; set; }
        public string USER_TYPE { get; set; }
        public string ENDPOINT { get; set; }
        /// <summary>
        /// ENDPOINT, P256DH and AUTH hold the browser subscription endpoint and keys; the test
        /// notification is sent only when all three are non-blank.
        /// </summary>
        public string P256DH { get; set; }
        public string AUTH { get; set; }

        public DateTime? EXPIRATION_TIME { get; set; }
        public DateTime? CREATED_AT { get; set; }
        public DateTime? LAST_ACTIVITY_AT { get; set; }
        public DateTime? LAST_NOTIFICATION_AT { get; set; }

        public PUSH_SUBSCRIPTION()
        {
        }

        /// <summary>
        /// Copies id and timestamps from the DTO, splits its UserId into number and type code, and
        /// takes endpoint, keys and expiry from the nested details.
        /// </summary>
        public PUSH_SUBSCRIPTION(PushSubscription sub)
        {
            Id = sub.Id;
            USER_ID = sub.UserId.ToInt();
            USER_TYPE = sub.UserId.TypeCode;
            CREATED_AT = sub.CreatedAt;
            LAST_ACTIVITY_AT = sub.LastActivityAt;
            LAST_NOTIFICATION_AT = sub.LastNotificationAt;
            PopulateSubDetails(sub?.Subscription);
        }

        /// <summary>
        /// Null details, or null keys, leave the affected columns null instead of throwing.
        /// </summary>
        public void PopulateSubDetails(PushSubscriptionDetails subDetails)
        {
            ENDPOINT = subDetails?.Endpoint;
            AUTH = subDetails?.Keys?.Auth;
            P256DH = subDetails?.Keys?.P256dh;
            EXPIRATION_TIME = subDetails?.ExpirationTime;
        }

        /// <summary>
        /// Always builds nested details and keys objects, even when the stored key columns are
        /// null.
        /// </summary>
        public PushSubscription MapToDto(cyvivanConnectState state)
        {
            return new PushSubscription
            {
                Id = Id,
                CreatedAt = CREATED_AT,
                Subscription = new PushSubscriptionDetails
                {
                    Endpoint = ENDPOINT,
                    ExpirationTime = EXPIRATION_TIME,
                    Keys = new PushSubscriptionKeys
                    {
                        P256dh = P256DH,
                        Auth = AUTH
                    }
                },
                UserId = state.GlobalizeId(USER_TYPE, USER_ID.ToString()),
                LastActivityAt = LAST_ACTIVITY_AT,
                LastNotificationAt = LAST_NOTIFICATION_AT
            };
        }
    }
    #endregion

    public class PushSubscriptionService : ServiceBase
    {
        /// <summary>
        /// Both dependencies must be set before any request is handled, because every handler calls
        /// them without a null check.
        /// </summary>
        public IPushSubscriptionsRepository PushSubscriptionsRepository { get; set; }
        public IPushNotificationSender Sender { get; set; }

        public PushSubscriptionService()
        {
            log.Debug($"{nameof(PushSubscriptionService)} created.");
        }

        /// <summary>
        /// Returns every subscription stored for the given user account; Subscriptions is null if
        /// the repository returns null.
        /// </summary>
        [RequireDbFilter]
        [AuthenticateUserAccount(false, ServiceModel.UserAccountRole.User, ServiceModel.UserAccountRole.ApiUser, ServiceModel.UserAccountRole.Branch, ServiceModel.UserAccountRole.Admin)]
        public GetPushSubscriptionsResponse Any(GetPushSubscriptions request)
        {
            request.ThrowIfNull(nameof(request));
            request.UserAccountId.ThrowIfEmpty(nameof(request.UserAccountId));

            List<PUSH_SUBSCRIPTION> subs = PushSubscriptionsRepository.GetPushSubscriptions(this.DbContext, request.UserAccountId);

            return new GetPushSubscriptionsResponse
            {
                UserAccountId = request.UserAccountId,
                Subscriptions = subs?.Select(s => s.MapToDto(this.State)).ToList()
            };
        }

        /// <summary>
        /// Registers or refreshes a subscription. An endpoint is required, because the repository
        /// uses it to find an existing row for this user.
        /// </summary>
        [RequireDbFilter]
        [AuthenticateUserAccount(false, ServiceModel.UserAccountRole.User, ServiceModel.UserAccountRole.ApiUser, ServiceModel.UserAccountRole.Branch, ServiceModel.UserAccountRole.Admin)]
        public SetPushSubscriptionsResponse Any(SetPushSubscriptions request)
        {
            request.ThrowIfNull(nameof(request));
            request.UserAccountId.ThrowIfEmpty(nameof(request.UserAccountId));
            request.Subscription.ThrowIfNull(nameof(request.Subscription));
            request.Subscription.Endpoint.ThrowIfNull(nameof(request.Subscription.Endpoint));

            var sub = PushSubscriptionsRepository.SetPushSubscription(this.DbContext, request.UserAccountId, request.Subscription);

            // Sends a test notification only for a saved row that has an id and non-blank keys and
            // endpoint.
            if (sub != null && sub.Id > 0 && !string.IsNullOrWhiteSpace(sub.P256DH) && !string.IsNullOrWhiteSpace(sub.AUTH) && !string.IsNullOrWhiteSpace(sub.ENDPOINT))
            {
                // The notification reuses the subscription id, converted to int, as its message
                // id.
                var testMessage = new PushNotificationMessage
                {
                    MessageId = sub.Id.ToInt(),
                    SubscriptionId = sub.Id,
                    RecipientId = request.UserAccountId,
                    Endpoint = sub.ENDPOINT,
                    Auth = sub.AUTH,
                    PublicKey = sub.P256DH,
                    Payload = new PushNotificationPayload()
                    {
                        Notification = new PushNotificationOptions()
                        {
                            Title = "Push erfolgreich eingerichtet",
                            Body = "Sie haben für dieses Gerät die Push-Benachrichtigungen erfolgreich eingerichtet!"
                        }
                    }
                };

                // Sending errors are logged and swallowed, so the registration still returns the
                // saved subscription.
                try
                {
                    var result = Sender.Send(this.DbContext, new List<PushNotificationMessage>() { testMessage }).FirstOrDefault();

                    // Only one message is sent, so only the first result is checked; a missing
                    // result counts as a failure.
                    if (result == null || result.Status != PushNoticationResult.Success)
                    {
                        log.Error($"{nameof(PushSubscription)} - Testnachricht nach neuer Subscription konnte nicht verschickt werden.\r\n" +
                                  $"Result Status: {result?.Status}\r\n" +
                                  $"Result Message: {result?.Message}");
                    }
                }
                catch (Exception ex)
                {
                    log.Error($"{nameof(PushSubscription)} - Fehler beim Versand der Testnachricht an die API.", ex);
                }
            }

            // Returns the stored row, either the refreshed existing one or the newly inserted one,
            // mapped back to the DTO.
            return new SetPushSubscriptionsResponse()
            {
                Subscription = sub.MapToDto(this.State)
            };
        }

        /// <summary>
        /// Deletes only subscriptions belonging to the given user; omitting SubscriptionIds deletes
        /// all of that user's subscriptions.
        /// </summary>
        [RequireDbFilter]
        [AuthenticateUserAccount(false, ServiceModel.UserAccountRole.User, ServiceModel.UserAccountRole.ApiUser, ServiceModel.UserAccountRole.Branch, ServiceModel.UserAccountRole.Admin)]
        public DeletePushSubscriptionsResponse Any(DeleteUserPushSubscriptions request)
        {
            request.ThrowIfNull(nameof(request));
            request.UserAccountId.ThrowIfEmpty(nameof(request.UserAccountId));

            PushSubscriptionsRepository.DeletePushSubscriptionByUser(this.DbContext, request.UserAccountId, request.SubscriptionIds);

            return new DeletePushSubscriptionsResponse();
        }

        /// <summary>
        /// Deletes the listed subscription ids whatever user owns them; this handler carries no
        /// user-account attribute, and the list must be non-empty.
        /// </summary>
        [RequireDbFilter]
        public DeletePushSubscriptionsResponse Any(DeletePushSubscriptions request)
        {
            request.ThrowIfNull(nameof(request));
            request.SubscriptionIds.ThrowIfNullOrEmpty(nameof(request.SubscriptionIds));

            PushSubscriptionsRepository.DeletePushSubscriptionById(this.DbContext, request.SubscriptionIds);

            return new DeletePushSubscriptionsResponse();
        }
    }

    public abstract class PushSubscriptionsRepositoryBase : IPushSubscriptionsRepository
    {
        public cyvivanConnectState State { get; set; }
        public IConfigurationManager ConfigurationManager { get; set; }

        /// <summary>
        /// Both the numeric id and the type code must match, so equal numbers with different type
        /// codes are kept apart.
        /// </summary>
        public List<PUSH_SUBSCRIPTION> GetPushSubscriptions(IOrmLiteDbContext dbContext, GlobalId userId)
        {
            return dbContext.Connection.Select<PUSH_SUBSCRIPTION>(s => s.USER_ID == userId.ToInt() && s.USER_TYPE == userId.TypeCode);
        }

        /// <summary>
        /// Works as an upsert keyed on the user plus the exact endpoint string. An existing row
        /// keeps its stored keys and expiry and only gets a new LAST_ACTIVITY_AT; otherwise Save
        /// inserts a new row with its Id still 0.
        /// </summary>
        public PUSH_SUBSCRIPTION SetPushSubscription(IOrmLiteDbContext dbContext, GlobalId userId, PushSubscriptionDetails pushSubDetails)
        {
            List<PUSH_SUBSCRIPTION> oldSubs = this.GetPushSubscriptions(dbContext, userId);

            if (!oldSubs.IsNullOrEmpty())
            {
                // The comparison is ordinal and case-sensitive; if the user has several rows with
                // the same endpoint, the first one returned is refreshed.
                var recordExists = oldSubs.FirstOrDefault(p => p.ENDPOINT == pushSubDetails.Endpoint);

                if (recordExists != null)
                {
                    // Timestamps use local server time.
                    recordExists.LAST_ACTIVITY_AT = DateTime.Now;
                    dbContext.Connection.Save(recordExists);

                    return recordExists;
                }
            }

            var newSub = new PUSH_SUBSCRIPTION()
            {
                USER_ID = userId.ToInt(),
                USER_TYPE = userId.TypeCode,
                CREATED_AT = DateTime.Now,
                LAST_ACTIVITY_AT = DateTime.Now
            };
            
            newSub.PopulateSubDetails(pushSubDetails);

            dbContext.Connection.Save(newSub);

            return newSub;
        }

        /// <summary>
        /// No ownership filter applies here, unlike DeletePushSubscriptionByUser.
        /// </summary>
        public void DeletePushSubscriptionById(IOrmLiteDbContext dbContext, List<long> subIds)
        {
            dbContext.Connection.DeleteByIds<PUSH_SUBSCRIPTION>(subIds);
        }

        /// <summary>
        /// Deletes the user's subscriptions: all of them, or only those among subIds.
        /// </summary>
        public void DeletePushSubscriptionByUser(IOrmLiteDbContext dbContext, GlobalId userId, List<long> subIds = null)
        {
            // Restricts deletion to the user's own rows. For example, if the user owns ids 3 and 5
            // and subIds is [5, 9], only 5 is deleted; a null or empty subIds selects both.
            var ids = this.GetPushSubscriptions(dbContext, userId)
                .Where(s => subIds.IsNullOrEmpty() || subIds.Contains(s.Id))
                .Select(s => s.Id)
                .ToList();

            // Skips the delete call when no matching row remains.
            if (ids.Count > 0)
                dbContext.Connection.DeleteByIds<PUSH_SUBSCRIPTION>(ids);
        }
    }
}

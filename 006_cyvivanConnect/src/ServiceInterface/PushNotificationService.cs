/*
 * Turns one queued push request into a web-push message, sends it through a message-queue RPC and
 * stores the outcome on the request. The service validates the request, switches the thread
 * culture, loads a DynamicMailContext, renders the template like a mail and reads the subscription
 * keys from the context data. The sender then makes the RPC and updates or deletes stored
 * subscriptions from the reported results. Post-processing follows only a successful send, and the
 * request row is saved whether the call succeeds or throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
	/// <summary>
	/// Delivers a queued <see cref="SendPushNotification" />: its template is merged with the data
	/// context like a mail (subject = title, body = text) and handed to the
	/// <see cref="IPushNotificationSender" /> for the subscription the context names in the keys
	/// below; the outcome is stored on the request.
	/// </summary>
	public class PushNotificationService : ServiceBase
	{
		/// <summary>
		/// Keys looked up in the context's Data; only the endpoint is required.
		/// </summary>
		public const string ENDPOINT_KEY = "PushEndpointUrl";
		public const string PUBLIC_KEY_KEY = "PushPublicKey";
		public const string AUTH_KEY = "PushAuth";
		public const string SUBSCRIPTION_ID_KEY = "PushSubscriptionId";
		public const string RECIPIENT_ID_KEY = "PushRecipientId";

		public IMailCreator MailCreator { get; set; }
		public IDataContextRepository DataContextRepository { get; set; }
		public IPushNotificationSender Sender { get; set; }
		public IMailPostProcessor MailPostProcessor { get; set; }

		public SendPushNotificationResponse Any(SendPushNotification request)
		{
			var response = new SendPushNotificationResponse
			{
				MessageId = request.Id,
				DataContextId = request.DataContextId,
				TemplateName = request.TemplateName
			};

			try
			{
				// Set first, so the saved row shows the attempt even when validation fails.
				request.ProcessedAt = DateTime.Now;

				if (string.IsNullOrWhiteSpace(request.TemplateName)) throw new ArgumentException("TemplateName must not be null or empty.", nameof(SendPushNotification.TemplateName));
				if (string.IsNullOrWhiteSpace(request.Culture)) throw new ArgumentException("Culture must not be null or empty.", nameof(SendPushNotification.Culture));

				// Both cultures are switched so rendering formats values and picks text in the
				// request's culture; the setting stays on the handling thread afterwards.
				Thread.CurrentThread.CurrentCulture = request.Culture.ToCultureInfo();
				Thread.CurrentThread.CurrentUICulture = request.Culture.ToCultureInfo();

				var context = DataContextRepository.Get(DbContext, request) as DynamicMailContext
					?? throw new NotSupportedException($"Push notifications need a {nameof(DynamicMailContext)}.");
				var content = MailCreator.CreateEmailMessages(DbContext, request.Culture, request.TemplateName, context, true);

				var message = new PushNotificationMessage
				{
					MessageId = request.Id,
					Endpoint = BulkNotificationService.GetString(context.Data, ENDPOINT_KEY),
					PublicKey = BulkNotificationService.GetString(context.Data, PUBLIC_KEY_KEY),
					Auth = BulkNotificationService.GetString(context.Data, AUTH_KEY),
					Payload = new PushNotificationPayload
					{
						Notification = new PushNotificationOptions
						{
							Title = content.Subject,
							Body = content.Body
						}
					}
				};
				// An absent or unparsable id leaves 0, which the sender skips when updating
				// subscriptions.
				long.TryParse(BulkNotificationService.GetString(context.Data, SUBSCRIPTION_ID_KEY), out var subscriptionId);
				message.SubscriptionId = subscriptionId;
				// RecipientId is set only when the value parses as a GlobalId.
				if (BulkNotificationService.GetString(context.Data, RECIPIENT_ID_KEY).TryParse(out GlobalId recipientId))
					message.RecipientId = recipientId;

				// Checked once the message is built, so a missing endpoint fails here before
				// anything is sent.
				if (message.Endpoint.IsNullOrEmptyAfterTrim())
					throw new ArgumentException($"The data context names no push subscription ({ENDPOINT_KEY}).");

				var result = Sender.Send(DbContext, new List<PushNotificationMessage> { message }).FirstOrDefault();

				// No result from the sender counts as Unknown and so as failure; the status text
				// is cut to 128 characters, e.g. "Success: " when the result has no message.
				response.Status = result?.Status ?? PushNoticationResult.Unknown;
				request.Success = response.Status == PushNoticationResult.Success;
				request.Status = $"{response.Status}: {result?.Message}".Truncate(128);

				// Post-processing errors are only logged, so a delivered push is never reported as
				// failed.
				if (request.Success && !context.NoPostProcessing)
				{
					try
					{
						MailPostProcessor?.ProcessPushNotification(DbContext, request, context, message);
					}
					catch (Exception e)
					{
						log.Warn("Could not post-process push notification: " + e.Message, e);
					}
				}
			}
			catch (Exception e)
			{
				// The request is marked failed and the exception rethrown; the finally block still
				// saves the request before the exception leaves the method.
				log.Error("Could not process push notification: " + e.Message, e);
				request.Success = false;
				request.Status = ("Could not process push notification: " + e.Message).Truncate(128);
				throw;
			}
			finally
			{
				DbContext.Connection.Save(request);
			}

			return response;
		}
	}

	/// <summary>
	/// Hands push notifications to the cyvivan platform, which delivers the web pushes: one
	/// <see cref="SendPushNotificationsApiRequest" /> RPC over the export MQ. Subscriptions the
	/// platform reports as gone are deleted, delivered ones get their notification time.
	/// </summary>
	public class PushNotificationSender : IPushNotificationSender
	{
		public const string EXCHANGE = "mx.servicestack";
		public const string ROUTING_KEY = "push_notifications";

		public IExportMessageFactory ExportMessageFactory { get; set; }
		public IConfigurationManager ConfigurationManager { get; set; }

		public List<PushNotificationResult> Send(IOrmLiteDbContext dbContext, List<PushNotificationMessage> notifications, CancellationToken ct = default)
		{
			// A null or empty list returns no results without touching the message queue or the
			// database.
			if (notifications.IsNullOrEmpty())
				return new List<PushNotificationResult>();

			ExportMessageFactory.ThrowIfNull("MQ-Server not configured for push notifications.");

			// The RPC is authenticated with the upload credentials from ExportOptions.
			var request = new SendPushNotificationsApiRequest
			{
				Username = ConfigurationManager.Settings.ExportOptions.UploadUserName,
				Password = ConfigurationManager.Settings.ExportOptions.UploadPassword,
				PushNotifications = notifications
			};

			SendPushNotificationsApiResponse response;
			using (var producer = ExportMessageFactory.CreateProducer())
			{
				response = producer.Rpc<SendPushNotificationsApiRequest, SendPushNotificationsApiResponse>(EXCHANGE, ROUTING_KEY, request, ct);
			}

			// A null response yields an empty list, and then no notification has a result.
			var results = response?.Results ?? new List<PushNotificationResult>();
			// Without a database context the results are returned unchanged; results without a
			// subscription id are skipped.
			if (dbContext != null)
			{
				foreach (var result in results.Where(r => r.SubscriptionId > 0))
				{
					// Unsubscribe deletes the stored subscription, Success updates only its
					// LAST_NOTIFICATION_AT column, and any other status leaves it untouched.
					if (result.Status == PushNoticationResult.Unsubscribe)
						dbContext.Connection.DeleteById<PUSH_SUBSCRIPTION>(result.SubscriptionId);
					else if (result.Status == PushNoticationResult.Success)
						dbContext.Connection.UpdateOnly(new PUSH_SUBSCRIPTION { LAST_NOTIFICATION_AT = DateTime.Now }, s => s.LAST_NOTIFICATION_AT, s => s.Id == result.SubscriptionId);
				}
			}

			return results;
		}
	}
}

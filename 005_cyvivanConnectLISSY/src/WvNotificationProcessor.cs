/*
 * Turns notifications into internal chat messages sent from the configured staff user to
 * "Systeminfo", choosing the topic from the mail generation context. An order context produces one
 * message per internal registration and a course reference produces one message tied to the
 * course. Anything else produces one message without a topic. Only a message without a mail
 * generation context lacks a due date. Every message goes through SendInternalNotification, which
 * sets the Topic and sends through ChatRepository using DbContext.
 */
using ServiceStack;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
	public class WvNotificationProcessor : ILocalNotificationProcessor
	{
		private IOrmLiteDbContext dbContext;

		public virtual IOrmLiteDbContext DbContext
		{
			// Without an assigned context, the getter asks the factory for a new one and does not
			// store it, so each access creates another.
			get { return dbContext ?? DbContextFactory.CreateDbContext(true); }
			set { dbContext = value; }
		}

		public IConfigurationManager ConfigurationManager { get; set; }
		public IDbContextFactory DbContextFactory { get; set; }
		public IChatRepository ChatRepository { get; set; }
		public cyvivanConnectState State { get; set; }

		public void HandleNotification(INotification message)
		{
			if (message.MailGenerationContext != null)
			{
				if (message.MailGenerationContext.DataContext != null)
				{
					// When the order has no internal registrations nothing is sent, because the
					// return below still skips the other branches.
					if (message.MailGenerationContext.DataContext is IHasOrderContext orderContextAccesser && orderContextAccesser.Order != null)
					{
						foreach (var internalRegistrationInfo in orderContextAccesser.Order.GetInternalRegistrationInfos())
						{
							SendInternalNotification(new SendInternalChatMessage
							{
								Subject = message.Header,
								Message = message.Body,
								RecipientName = "Systeminfo",
								SenderName = "cyvivan.Connect",
								SenderId = State.GlobalizeId(GlobalId.StafferType, ConfigurationManager.Settings.TargetSystemOptions.UserId),
								MskId = Constants.Mask.DOZENT2KURS,
								TopicId = new GlobalId(State.VendorId,
									GlobalId.InternalRegistrationsType,
									StringHelper
										.ToInt(internalRegistrationInfo.InternalRegistrationId)),
								DueDate = message.MailGenerationContext.DueDate
							});
						}
						return;
					}

					// Checked only when the data context is not an order context with an order; an
					// empty CourseId falls through to the message without a topic.
					if (message.MailGenerationContext.DataContext is ICourseReference courseReferenceAccesser && !courseReferenceAccesser.CourseId.IsNullOrEmpty())
					{
						SendInternalNotification(new SendInternalChatMessage
						{
							Subject = message.Header,
							Message = message.Body,
							RecipientName = "Systeminfo",
							SenderName = "cyvivan.Connect",
							SenderId = State.GlobalizeId(GlobalId.StafferType, ConfigurationManager.Settings.TargetSystemOptions.UserId),
							MskId = Constants.Mask.KURS,
							TopicId = new GlobalId(State.VendorId, GlobalId.CourseType, courseReferenceAccesser.CourseId),
							DueDate = message.MailGenerationContext.DueDate

						});
						return;
					}
				}

				SendInternalNotification(new SendInternalChatMessage
				{
					Subject = message.Header,
					Message = message.Body,
					RecipientName = "Systeminfo",
					SenderName = "cyvivan.Connect",
					SenderId = State.GlobalizeId(GlobalId.StafferType, ConfigurationManager.Settings.TargetSystemOptions.UserId),
					DueDate = message.MailGenerationContext.DueDate
				});
			}
			else
			{
				SendInternalNotification(new SendInternalChatMessage
				{
					Subject = message.Header,
					Message = message.Body,
					RecipientName = "Systeminfo",
					SenderName = "cyvivan.Connect",
					SenderId = State.GlobalizeId(GlobalId.StafferType, ConfigurationManager.Settings.TargetSystemOptions.UserId)
				});
			}
		}

		public void SendInternalNotification(SendInternalChatMessage req)
		{
			// Overwrites any Topic the caller set.
			req.Topic = "Wiedervorlage";
			ChatRepository.SendInternalMessage(DbContext, req);
		}
	}
}

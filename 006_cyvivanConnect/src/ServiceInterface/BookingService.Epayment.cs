using System;
using System.Linq;
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
	public partial class BookingService
	{
		/// <summary>
		/// Mail templates of the reminders queued for a pending e-payment (CreateEpaymentNotifications).
		/// </summary>
		private static readonly string[] s_epaymentReminderTemplates = { "epayment_reminder.tmpl", "epayment_last_reminder.tmpl" };

		/// <summary>
		/// Books an e-payment for the stored order orderId (course database through
		/// IBookingRepository.AcceptPayment): the payment reminders and a pending automatic
		/// confirmation of the reservation request are dropped, as the payment completes the
		/// booking; with sendBookingConfirmation the (deferred) booking confirmation goes out.
		/// With validateEpayment an invalid transaction is rejected (payment errors on the order).
		/// </summary>
		private AcceptEpaymentResult AcceptEpayment(InternalOrder order, EpaymentTransactionInfo epayment, bool validateEpayment, long orderId, bool sendBookingConfirmation)
		{
			var result = new AcceptEpaymentResult();
			if (epayment == null || (validateEpayment && !ValidateEpayment(epayment, order)))
			{
				log.Warn($"E-payment for order {order.OrderId} rejected: {order.PaymentErrors?.Select(x => x.Message).ConcatStrings(", ")}");
				return result;
			}

			BookingRepository.AcceptPayment(DbContext, order, epayment);
			order.PaymentDetails.EpaymentTransaction = epayment;

			var dataContext = order.CreateBookingNotificationDataContext(ConfigurationManager.Settings.NotificationOptions);
			RemoveEpaymentReminders(orderId, dataContext);

			if (!order.OrderId.IsNullOrEmpty())
			{
				var orderKey = order.OrderId;
				result.CancelledReservationRequest = LocalMessageClient.EditPendingMessage<AutoConfirmReservation>(
					x => x.OrderId == orderKey, null, job => job.Acked = true) > 0;
			}

			if (sendBookingConfirmation && this.ShouldSendConfirmationMail(order))
			{
				AsyncEmailService.SendAsync(new SendEmail
				{
					Culture = order.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
					TemplateName = order.GetConfirmationTemplate(result.CancelledReservationRequest),
					DataContext = dataContext,
					DataContextType = typeof(BookingConfirmationMailContext),
					DataContextId = orderId
				});
			}

			return result;
		}

		/// <summary>
		/// Cancels the payment reminders still queued for the order (they hold the given current
		/// mail context from now on); returns how many there were.
		/// </summary>
		private int RemoveEpaymentReminders(long orderId, BookingConfirmationMailContext dataContext)
		{
			var count = LocalMessageClient.EditPendingMessage<SendEmail>(
				x => x.DataContextId == orderId && s_epaymentReminderTemplates.Contains(x.TemplateName),
				mail =>
				{
					mail.DataContext = dataContext;
					mail.Status = "Payment reminder no longer required.";
				},
				job => job.Acked = true);

			log.Debug($"{count} payment reminder(s) of order {orderId} removed.");
			return count;
		}

		/// <summary>
		/// A booked attendee of an online course whose access data were due already (the regular
		/// bulk job has run): the access data have to be sent right away.
		/// </summary>
		private static bool IsLastMinuteOnlineAccess(AttendantInfo info)
		{
			var access = info?.OrderDetail?.Course?.OnlineAccess;
			return access?.SendAccessDataAt != null
				&& access.SendAccessDataAt <= DateTime.Now
				&& (!access.ValidTo.HasValue || access.ValidTo >= DateTime.Now)
				&& info.Attendant != null
				&& info.Attendant.IsNormalRegistration
				&& info.Attendant.InternalRegistrations.NotNullOrEmpty();
		}
	}
}

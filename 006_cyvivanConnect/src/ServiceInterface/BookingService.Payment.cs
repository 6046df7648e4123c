/*
 * Handles changes to orders that already exist: it resolves pending reservation requests
 * automatically and switches an order's payment method, and it has thin entry points for accepting
 * payments. Both order handlers load the stored order and its user account, throw when either is
 * missing, and then change the order in memory. Auto-confirmation rebuilds a fresh order from the
 * changed one and runs it through ProcessOrder inside a transaction held under the shared
 * s_orderSyncLock. A payment change validates first and restores the old details on failure;
 * otherwise it persists under the same lock and then writes protocol entries and sends mails.
 * Rollback mode, taken from the order or the test settings, discards the transaction after
 * processing but still returns the response.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ServiceStack;
using cyvivan.Connect.ServiceInterface.Localization;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
	public partial class BookingService : ServiceBase
	{
		/// <summary>
		/// Resolves an order's reservation requests: with Cancel set, attendants are cancelled;
		/// otherwise reservations become normal registrations, and the result is processed again as
		/// a new order.
		/// </summary>
		[RequireDbFilter]
		[LogRequest]
		public PlaceOrderResponse Any(AutoConfirmReservation request)
		{
			// The order id is the only lookup key, so an empty one fails before any database
			// access.
			if (request.OrderId.IsNullOrEmpty())
			{
				throw new ArgumentException("OrderId");
			}

			InternalOrder order = OrderRepository.GetOrder(DbContext, x => x.OrderId == request.OrderId);

			// An order without details has nothing to confirm and is reported as not found.
			if (order == null || order.OrderDetails.IsNullOrEmpty())
			{
				throw new cyvivanConnectException("OrderNotFound", Localization.Booking.OrderNotFoundBody.Fmt(request.OrderId));
			}

			// Without partial confirmation, at least one detail must still be a reservation
			// request; an order whose details are all handled is rejected.
			if (!this.ConfigurationManager.Settings.BookingOptions.AllowPartialReservationConfirmation && !order.OrderDetails.Any(od => od.IsReservationRequest()))
			{
				throw new cyvivanConnectException("ReservationAlreayProcessed", "Reservation has already been processed.");
			}

			// With partial confirmation, every detail must be either a request or a confirmation,
			// and an order whose reservation is already complete is rejected.
			if (this.ConfigurationManager.Settings.BookingOptions.AllowPartialReservationConfirmation)
			{
				if (order.OrderDetails.Any(od => !od.IsReservationRequest() && !od.IsReservationConfirmation()))
				{
					throw new cyvivanConnectException("ReservationInconsitant", "Reservation has other modes than request and confirm.");
				}

				if (order.IsReservationComplete())
				{
					throw new cyvivanConnectException("ReservationComplete", "Reservation has already been completely processed.");
				}
			}

			// The account is loaded separately from the order and attached before SetUserAccount
			// and the later rebuild of the order.
			order.UserAccount = UserAccountRepository.GetUserAccountById(DbContext, order.UserAccountId);

			if (order.UserAccount == null)
			{
				throw new UserAccountNotFoundException(Localization.Booking.UserAccountNotFoundBody.Fmt(order.UserAccountId));
			}

			order.SetUserAccount();
			log.DebugFormat("User account retrieved from database");

			// This partial-confirmation path is skipped for epayment orders; it switches every
			// detail that has attendants to Confirmation, including details already confirmed.
			if (this.ConfigurationManager.Settings.BookingOptions.AllowPartialReservationConfirmation && order.PaymentDetails?.PaymentMethod != PaymentMethod.epayment)
			{
				foreach (InternalOrderDetail orderDetail in order.OrderDetails.Where(x => x.Attendants.NotNullOrEmpty()))
				{
					foreach (InternalAttendant attendant in orderDetail.Attendants)
					{
						// Reservation and Normal attendants become Cancelled when Cancel is set
						// and Normal otherwise; any other level, for example one already
						// Cancelled, is moved to WaitingList.
						if (attendant.RegistrationLevel.IsIn(RegistrationLevel.Reservation, RegistrationLevel.Normal))
						{
							attendant.RegistrationLevel = request.Cancel ? RegistrationLevel.Cancelled : RegistrationLevel.Normal;

							if (request.Cancel)
							{
								attendant.Note = "Automatische Stornierung";
							}
						}
						else
						{
							attendant.RegistrationLevel = RegistrationLevel.WaitingList;
						}
					}

					orderDetail.ReservationMode = ReservationMode.Confirmation;
				}
			}
			else
			{
				// In the default path only details still in request mode are touched; details
				// without attendants are ignored.
				foreach (InternalOrderDetail orderDetail in order.OrderDetails.Where(x => x.IsReservationRequest() && x.Attendants.NotNullOrEmpty()))
				{
					if (request.Cancel)
					{
						// A detail is cancelled only when the order is not prepaid and the detail
						// has an unpaid fee, for example TotalFee 50 and AmountPaid 0; its mode
						// becomes Cancellation, every attendant is cancelled, and the loop moves
						// to the next detail.
						if (order.PaymentDetails?.PaymentMethod != PaymentMethod.Prepayment && orderDetail.Fees != null && orderDetail.Fees.TotalFee > 0 && orderDetail.Fees.AmountPaid == 0)
						{
							order.AddProtocol(Localization.Booking.AutoCancellationHeader, Localization.Booking.AutoCancellationBody, "booking.autoconfirmation.cancel.log");

							log.Debug("Automatic cancellation: Set registration levels to cancelled.");

							orderDetail.ReservationMode = ReservationMode.Cancellation;

							foreach (InternalAttendant attendant in orderDetail.Attendants)
							{
								attendant.RegistrationLevel = RegistrationLevel.Cancelled;
							}

							continue;
						}

						// Otherwise the whole request stops here: a booking error is recorded, the
						// order is saved, a notification goes out and the order is returned
						// without the reprocessing below, leaving any later details untouched.
						log.WarnFormat("Skip cancellation for course {0} since registration has no open fees.", orderDetail.Course);

						order.AddBookingError("error.autoconfirmation", Localization.Booking.SkipAutoConfirmationHeader, Localization.Booking.SkipAutoConfirmationBody);

						OrderRepository.SaveOrder(DbContext, order);

						var mail = new SendEmail()
						{
							Culture = order.Culture ?? this.ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
							TemplateName = order.GetLogTemplate(),
							DataContext = order.CreateBookingNotificationDataContext(this.ConfigurationManager.Settings.NotificationOptions),
							DataContextType = typeof(BookingConfirmationMailContext),
							DataContextId = order.Id
						};

						order.AddProtocol(Localization.Booking.SkipAutoConfirmationHeader, Localization.Booking.SkipAutoConfirmationBody, "error.booking.autoconfirmation.log");

						this.NotificationManager.Notify($"error.booking.autoconfirmation.log.{order.ConcatTags()}", Localization.Booking.SkipAutoConfirmationHeader, Localization.Booking.SkipAutoConfirmationBody, mail);

						return new PlaceOrderResponse { Order = order.ToOrder(), UserAccount = order.UserAccount };
					}

					// On the confirmation path the detail moves to Confirmation, and only
					// attendants at Reservation level are raised to Normal; other levels keep
					// their value.
					log.Debug("Automatic confirmation: Set registration levels to normal.");

					orderDetail.ReservationMode = ReservationMode.Confirmation;

					foreach (InternalAttendant attendant in orderDetail.Attendants.Where(x => x.RegistrationLevel == RegistrationLevel.Reservation))
					{
						attendant.RegistrationLevel = RegistrationLevel.Normal;
					}
				}
			}

			// Either source is enough to request rollback: the order's own Rollback flag or the
			// RollbackRegistrations test option.
			bool rollback = order.Rollback.HasValue && order.Rollback.Value || this.ConfigurationManager.Settings.TestOptions?.RollbackRegistrations == true;

			lock (s_orderSyncLock)
			{
				using (IDbTransaction trans = DbContext.BeginTransaction(rollback ? DbTransactionScope.Rollback : DbTransactionScope.Commit))
				{
					// A new InternalOrder is built from the changed order and its courses, so
					// ProcessOrder sees the updated modes and levels; no session is passed.
					var newOrder = InternalOrder.Create(order.UserAccount, order.ToOrder(), order.Guest, order.OneWay, order.OrderDetails.Select(x => x.Course).ToArray());

					PlaceOrderResponse response = ProcessOrder(newOrder, null);

					// In rollback mode every write made by ProcessOrder is discarded after the
					// response is built, and the response is still returned.
					if (rollback)
					{
						trans.Rollback();
						log.Warn("TESTMODE-Order has been rolled back.");
					}
					else
					{
						trans.Commit();
					}

					return response;
				}
			}
		}

		/// <summary>
		/// Lets manager or branch accounts change the payment details of an existing order;
		/// validation and persistence happen in ChangePaymentMethod.
		/// </summary>
		[RequireDbFilter]
		[LogRequest]
		[AuthenticateUserAccount(false, UserAccountRole.Manager, UserAccountRole.Branch)]
		public PlaceOrderResponse Any(ChangePaymentDetails request)
		{
			if (request.OrderId.IsNullOrEmpty())
			{
				throw new ArgumentException("OrderId");
			}

			request.PaymentDetails.ThrowIfNull("PaymentDetails");

			InternalOrder order = OrderRepository.GetOrder(DbContext, x => x.OrderId == request.OrderId);

			if (order == null || order.OrderDetails.IsNullOrEmpty())
			{
				throw new cyvivanConnectException("OrderNotFound", Localization.Booking.OrderNotFoundBody.Fmt(request.OrderId));
			}

			log.DebugFormat("Order retrieved from database");

			order.UserAccount = UserAccountRepository.GetUserAccountById(DbContext, order.UserAccountId);

			if (order.UserAccount == null)
			{
				throw new UserAccountNotFoundException(Localization.Booking.UserAccountNotFoundBody.Fmt(order.UserAccountId));
			}

			order.SetUserAccount();
			log.Debug("User account retrieved from database");
			// Course details are loaded onto the order before the payment change is validated.
			CourseRepo.LoadCourseDetails(DbContext, order, false);
			log.Debug("Courses retrieved from database");

			var oldPaymentDetails = order.PaymentDetails;
			var newPaymentDetails = request.PaymentDetails;

			return ChangePaymentMethod(order, oldPaymentDetails, newPaymentDetails);
		}

		/// <summary>
		/// Applies the new payment details and validates them. If they are valid, it persists the
		/// change and sends notifications; if not, it restores the old details and returns the
		/// validation status.
		/// </summary>
		private PlaceOrderResponse ChangePaymentMethod(InternalOrder order, PaymentDetails oldPaymentDetails, PaymentDetails newPaymentDetails)
		{
			// The new details are set first because ValidatePaymentDetails reads them from the
			// order.
			order.PaymentDetails = newPaymentDetails;

			ValidatePaymentDetails(order, null, false);

			// An order without fees records NoPaymentDetailsRequired.
			if (!order.HasFees)
			{
				order.AddValidationError(ValidationErrorCode.NoPaymentDetailsRequired, "paymentDetails", Localization.Booking.NoPaymentDetailsRequired, false);
			}

			// Keeping the same method counts as unchanged unless something relevant differs: the
			// bank account id for debit, the provider name for epayment; repeating any other
			// method is always unchanged.
			if (newPaymentDetails.PaymentMethod == oldPaymentDetails.PaymentMethod)
			{
				if (newPaymentDetails.PaymentMethod == PaymentMethod.debit)
				{
					if (newPaymentDetails.BankAccountId == oldPaymentDetails.BankAccountId)
					{
						order.AddValidationError(ValidationErrorCode.PaymentMethodUnchanged, "paymentDetails", Localization.Booking.BankAccountIdUnchanged, false);
					}
				}
				else if (newPaymentDetails.PaymentMethod == PaymentMethod.epayment)
				{
					if (newPaymentDetails.EpaymentTransaction?.ProviderName == oldPaymentDetails.EpaymentTransaction?.ProviderName)
					{
						order.AddValidationError(ValidationErrorCode.PaymentMethodUnchanged, "paymentDetails", Localization.Booking.EpaymentProviderUnchanged, false);
					}
				}
				else
				{
					order.AddValidationError(ValidationErrorCode.PaymentMethodUnchanged, "paymentDetails", Localization.Booking.PaymentMethodUnchanged, false);
				}
			}

			ValidatePaymentDetails(order, null, false);

			// The errors collected above are combined into ValidationStatus, which decides between
			// rejecting and saving.
			order.AggregateValidationStatus();

			// immediately return if order is not valid anymore
			if (order.ValidationStatus != ValidationStatus.Valid)
			{
				order.PaymentDetails = oldPaymentDetails;

				return new PlaceOrderResponse { Order = order.ToOrder(), UserAccount = order.UserAccount, ResponseStatus = order.ToResponseStatus() };
			}

			// Under the shared lock and a committing transaction, the payment change, the order,
			// the coupons and the SEPA mandate check run together.
			lock (s_orderSyncLock)
			{
				using (DbContext.BeginTransaction(DbTransactionScope.Commit))
				{
					BookingRepository.ChangePayment(DbContext, order, order.PaymentDetails);
					OrderRepository.SaveOrder(DbContext, order);
					CouponRepository.ChangePaymentMethod(DbContext, order);
					CheckSepaMandate(order);
				}
			}

			OrderRepository.SaveOrder(DbContext, order);

			// The same mail context feeds the log mail, the epayment notifications and the
			// confirmation mail.
			var context = order.CreateBookingNotificationDataContext(this.ConfigurationManager.Settings.NotificationOptions);

			var mail = new SendEmail()
			{
				Culture = order.Culture ?? this.ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
				TemplateName = "booking_change_payment_log.tmpl",
				DataContext = context,
				DataContextType = typeof(BookingConfirmationMailContext),
				DataContextId = order.Id
			};

			order.AddProtocol(Localization.Booking.PaymentDetailsChangedHeader, Localization.Booking.PaymentDetailsChangedBody.Fmt(order.UserAccount.GetUserAccountPerson(), order.Tan), "info.booking.paymentChanged.log");

			// Switching to epayment with payment reminders enabled sends the epayment
			// notifications; switching away from epayment with confirmation-at-payment enabled may
			// send the booking confirmation instead.
			if (newPaymentDetails.PaymentMethod == PaymentMethod.epayment && this.ConfigurationManager.Settings.NotificationOptions.SendPaymentReminder)
			{
				// Übermittlung des Zugriffslinks bei EPayment-Vorgang ohne Zahlungseingang
				CreateEpaymentNotifications(order, context);
			}
			else if (oldPaymentDetails.PaymentMethod == PaymentMethod.epayment && newPaymentDetails.PaymentMethod != PaymentMethod.epayment && this.ConfigurationManager.Settings.NotificationOptions.SendBookingConfirmationAtPayment)
			{
				if (this.ShouldSendConfirmationMail(order))
				{
					List<SendEmail> sentMessages = LocalMessageClient.GetMails(order.Id);

					string templateName = order.GetConfirmationTemplate(false);

					// The confirmation is sent only if no mail with the same template is recorded
					// for the order, so switching back and forth does not send it twice; it is due
					// after GetConfirmationDelay minutes.
					if (sentMessages.IsNullOrEmpty() || !sentMessages.Any(x => x.TemplateName == templateName))
					{
						int delay = GetConfirmationDelay(order);

						var sendMail = new SendEmail()
						{
							Culture = order.Culture ?? this.ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
							TemplateName = order.GetConfirmationTemplate(false),
							DataContext = context,
							DataContextType = typeof(BookingConfirmationMailContext),
							DataContextId = order.Id,
							DueDate = DateTime.Now.AddMinutes(delay)
						};

						AsyncEmailService.SendAsync(sendMail);

						order.AddProtocol(Localization.Booking.BookingConfirmationSendHeader, Localization.Booking.BookingConfirmationSendBody.Fmt(context.MailTo), "success.booking.confirmation");
					}
					else
					{
						log.Warn("Did not send confirmation mail on change of payment method again. It had already been sent.");
					}
				}
			}

			// The log mail built above is attached to the tagged paymentChanged notification,
			// which is sent on every successful change.
			NotificationManager.Notify("info.booking.paymentChanged.log." + order.ConcatTags(), Localization.Booking.PaymentDetailsChangedHeader, Localization.Booking.PaymentDetailsChangedBody.Fmt(order.UserAccount.GetUserAccountPerson(), order.Tan), mail);

			return new PlaceOrderResponse { Order = order.ToOrder(), UserAccount = order.UserAccount };
		}

		/// <summary>
		/// Both accept-payment endpoints hand their request unchanged to ProcessPaymentRequest.
		/// </summary>
		[WaitForDbRequestFilter]
		[LogRequest(Force = true)]
		public AcceptPaymentResponse Any(AcceptPaymentOneWay request) => ProcessPaymentRequest(request);

		[WaitForDbRequestFilter]
		[LogRequest(Force = true)]
		public AcceptPaymentResponse Any(AcceptPayment request) => ProcessPaymentRequest(request);
	}
}

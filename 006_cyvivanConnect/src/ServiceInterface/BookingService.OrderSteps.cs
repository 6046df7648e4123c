/*
 * Places and edits bookings. The public AlterOrder endpoint loads the user account and any stored
 * order for the request. It then runs order processing inside a transaction under a shared lock,
 * and rolls that transaction back instead of committing in test mode. ProcessSupervisedOrder
 * validates an order, saves it, and hands it to the booking repository inside a nested transaction
 * before queuing confirmation and XML mails. Its finally blocks then send a log notification, save
 * the order again, run an optional SQL hook, archive the protocol and stamp State.LastOrder.
 * Helper methods build a read-only session token, schedule e-payment reminder mails from computed
 * delays, and create, request or extend SEPA mandates.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using ServiceStack.Logging;

namespace cyvivan.Connect.ServiceInterface
{
    public partial class BookingService : ServiceBase
    {
        #region Editing Methods
        /// <summary>
        /// A rejected order returns early with an error response; one-way orders are also marked
        /// failed, notified and possibly saved first. Otherwise the order is saved, processed and
        /// notified, and the response carries course status updates. An exception marks the order
        /// failed and is rethrown wrapped, but only after the finally blocks have sent the log
        /// notification, saved and archived.
        /// </summary>
        private PlaceOrderResponse ProcessSupervisedOrder(InternalOrder incomingOrder, SessionData session)
        {
            // ValidationStatus is read right after this call. A one-way order tolerates
            // PartiallyInvalid and goes on to booking, while a two-way order stops on
            // PartiallyInvalid as well as on Invalid.
            ValidateSupervisedOrder(incomingOrder);
            // Handle validation
            if (incomingOrder == null || (incomingOrder.ValidationStatus == ValidationStatus.Invalid || (!incomingOrder.OneWay && incomingOrder.ValidationStatus == ValidationStatus.PartiallyInvalid)))
            {
                // Handle validation errors for oneway-request:
                if (incomingOrder.OneWay)
                {
                    // Only one-way orders get their status set to Failed here. A rejected two-way
                    // order keeps its status and reports its problems only through the
                    // ResponseStatus built below.
                    incomingOrder.BookingStatus = BookingStatus.Failed;
                    incomingOrder.AddBookingError("BookingNotCompleteError", "executeBooking-oneway", "Oneway-Booking is not complete because validation failed.");
                    incomingOrder.AddProtocol(Localization.Booking.OneWayValidationErrorHeader, Localization.Booking.OneWayValidationErrorBody.Fmt(incomingOrder.Tan, incomingOrder.UserAccount), "error.booking.validation", ProtocolRecipient.All);
                    var sendEmail = new SendEmail
                    {
                        Culture = incomingOrder.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                        TemplateName = "booking_log.tmpl",
                        DataContext = incomingOrder.CreateBookingNotificationDataContext(ConfigurationManager.Settings.NotificationOptions),
                        DataContextType = typeof(BookingConfirmationMailContext),
                        DataContextId = incomingOrder.Id
                    };
                    // The topic joins the fixed prefix with ConcatTags, so notification routing
                    // can differ per combination of order tags.
                    NotificationManager.Notify($"error.booking.validation.{incomingOrder.ConcatTags()}", sendEmail);
                    // The failed one-way order is persisted unless the test settings ask for
                    // rolled-back registrations; a null TestOptions counts as normal operation.
                    if (ConfigurationManager.Settings.TestOptions == null || !ConfigurationManager.Settings.TestOptions.RollbackRegistrations)
                    {
                        OrderRepository.SaveOrder(DbContext, incomingOrder);
                    }
                }
                // This early response has no StatusUpdates. ResponseStatus carries the validation
                // errors back to the caller.
                return new PlaceOrderResponse
                {
                    Order = incomingOrder.ToOrder(),
                    UserAccount = incomingOrder.UserAccount,
                    ResponseStatus = incomingOrder.ToResponseStatus()
                };
            }
            try
            {
                // The export target is stamped before the first save, so the stored order already
                // carries it.
                incomingOrder.WS_InstanceId = ConfigurationManager.Settings.ExportOptions.ExportTarget;
                // This is the first of two saves. The save in the finally block persists the
                // status, errors and protocol entries added during processing.
                OrderRepository.SaveOrder(DbContext, incomingOrder);
                // The commit at the end of this block is reached only when every step inside
                // succeeds; any exception jumps to the catch and skips it.
                using (var transaction = DbContext.BeginTransaction(DbTransactionScope.Nested))
                {
                    // The returned list is iterated further down to send one XML mail per entry.
                    var xmlContentList = BookingRepository.ProcessSupervisedOrder(DbContext, incomingOrder);
                    // BookingStatus is recomputed here because both the confirmation branch below
                    // and the finally block compare it with Completed.
                    incomingOrder.AggregateBookingStatus();
                    incomingOrder.AddProtocol(Localization.Booking.BookingCompleteHeader, Localization.Booking.BookingCompleteBody.Fmt(incomingOrder, incomingOrder.UserAccount), "success.booking.complete", ProtocolRecipient.Admin);
                    // The token is replaced only when MustGenerateToken says so; otherwise the
                    // order keeps its existing token.
                    if (incomingOrder.MustGenerateToken(session))
                    {
                        // Token fill: Create session token for users without one we can connect to (guest, bot) or let order id (and original token) stay unchanged 
                        //             (i.e. for platform registration)
                        incomingOrder.Token = CreateReadonlyToken(incomingOrder, session);
                    }
                    // Built once and shared: the confirmation mail uses it as its data context,
                    // and the protocol entry reads its MailTo address.
                    var dataContext = incomingOrder.CreateBookingNotificationDataContext(ConfigurationManager.Settings.NotificationOptions);
                    if (this.ShouldSendConfirmationMail(incomingOrder))
                    {
                        // The confirmation is due five minutes after local now. For example, an
                        // order processed at 10:00 gets a DueDate of 10:05.
                        var delay = 5;
                        var sendEmail = new SendEmail
                        {
                            Culture = incomingOrder.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                            TemplateName = "booking_confirmation_supervised.tmpl",
                            DataContext = dataContext,
                            DataContextType = typeof(BookingConfirmationMailContext),
                            DataContextId = incomingOrder.Id,
                            DueDate = DateTime.Now.AddMinutes(delay)
                        };
                        AsyncEmailService.SendAsync(sendEmail);
                        incomingOrder.AddProtocol(Localization.Booking.BookingConfirmationSendHeader, Localization.Booking.BookingConfirmationSendBody.Fmt(dataContext.MailTo), "success.booking.confirmation", ProtocolRecipient.Admin);
                        // The confirmation mail is already queued at this point. A status other
                        // than Completed only adds an error entry; it does not cancel the mail.
                        if (incomingOrder.BookingStatus != BookingStatus.Completed)
                        {
                            incomingOrder.AddBookingError("BookingStatusNotCompleteError", "executeBooking-try", "Booking is not complete but no exception was thrown.");
                        }
                    }
                    // V#3 Send XML to PRIVORIA
                    if (!ConfigurationManager.Settings.NotificationOptions.PrivoriaXmlMailRecipient.IsNullOrEmptyAfterTrim() && ConfigurationManager.Settings.NotificationOptions.PrivoriaXmlMailRecipient.IsValidEmail())
                    {
                        // XML mails go out only when the configured recipient is non-blank and a
                        // valid address. Each XML document becomes its own mail, due immediately,
                        // and an empty list sends none.
                        foreach (var xmlContent in xmlContentList)
                        {
                            var xmlMailContext = new OrderXmlMailContext
                            {
                                MailTo = ConfigurationManager.Settings.NotificationOptions.PrivoriaXmlMailRecipient,
                                Content = xmlContent
                            };

                            var sendEmail = new SendEmail
                            {
                                Culture = incomingOrder.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                                TemplateName = "booking_xml.tmpl",
                                DataContext = xmlMailContext,
                                DataContextType = typeof(OrderXmlMailContext),
                                DataContextId = incomingOrder.Id,
                                DueDate = DateTime.Now
                            };

                            AsyncEmailService.SendAsync(sendEmail);
                        }
                    }
                    // The commit happens before the response is built.
                    transaction.Commit();
                    return new PlaceOrderResponse
                    {
                        Order = incomingOrder.ToOrder(),
                        UserAccount = incomingOrder.UserAccount,
                        StatusUpdates = GetCourseStatusList(incomingOrder)
                    };
                }
            }
            catch (Exception ex)
            {
                // The order is marked Failed and the exception text and stack trace are recorded
                // on it, so the later save stores the failure.
                log.ErrorFormat("Unexpected error during booking processing: " + ex.Message, ex);
                incomingOrder.BookingStatus = BookingStatus.Failed;
                incomingOrder.AddBookingError("ExecuteBookingExceptionError", ex.Message, ex.StackTrace);
                var responseStatus = ex.ToResponseStatus();
                // An exception that maps to a response status with an error list has each error
                // copied onto the order, gets a protocol entry, and is rethrown as
                // cyvivanConnectException with its error code. Any other exception is wrapped in a
                // plain Exception. In both cases the original exception becomes the inner
                // exception.
                if (responseStatus != null && responseStatus.Errors != null)
                {
                    foreach (var error in responseStatus.Errors)
                    {
                        incomingOrder.AddBookingError(error);
                    }

                    incomingOrder.AddProtocol(Localization.Booking.BookingErrorHeader, Localization.Booking.BookingErrorBody.Fmt(incomingOrder.Tan, incomingOrder.UserAccount, responseStatus.ErrorCode, responseStatus.Message), "error.booking.log", ProtocolRecipient.Admin);
                    throw new cyvivanConnectException(responseStatus.ErrorCode, Localization.Booking.RegistrationError, ex);
                }
                throw new Exception(Localization.Booking.RegistrationError, ex);
            }
            finally
            {
                // The notification runs in its own try so a failure here cannot skip the save in
                // the inner finally. Such a failure still propagates once that finally has run.
                try
                {
                    var sendEmail = new SendEmail
                    {
                        Culture = incomingOrder.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                        TemplateName = incomingOrder.GetLogTemplate(),
                        DataContext = incomingOrder.CreateBookingNotificationDataContext(ConfigurationManager.Settings.NotificationOptions),
                        DataContextType = typeof(BookingConfirmationMailContext),
                        DataContextId = incomingOrder.Id
                    };
                    // By now the status is either Failed, set by the catch or the one-way path, or
                    // the value computed during processing. Only Completed selects the success
                    // topic and header.
                    if (incomingOrder.BookingStatus == BookingStatus.Completed)
                    {
                        NotificationManager.Notify($"success.booking.log.{incomingOrder.ConcatTags()}", Localization.Booking.BookingCompleteHeader, Localization.Booking.BookingCompleteBody.Fmt(incomingOrder.Tan, incomingOrder.UserAccountPerson), sendEmail);
                        incomingOrder.AddProtocol(Localization.Booking.BookingProtocolSentHeader, Localization.Booking.BookingProtocolSentBody, "success.booking.log", ProtocolRecipient.Admin);
                    }
                    else
                    {
                        NotificationManager.Notify($"error.booking.log.{incomingOrder.ConcatTags()}", Localization.Booking.BookingErroneousHeader, Localization.Booking.BookingErroneousBody.Fmt(incomingOrder.Tan, incomingOrder.UserAccountPerson), sendEmail);
                        incomingOrder.AddProtocol(Localization.Booking.BookingProtocolSentHeader, Localization.Booking.BookingProtocolSentBody, "error.booking.log", ProtocolRecipient.Admin);
                    }
                }
                finally
                {
                    // This second save captures everything added since the first save, including
                    // the log protocol entry written just above when the notification succeeded.
                    OrderRepository.SaveOrder(DbContext, incomingOrder);
                    // Hook errors are logged and swallowed so they never replace the booking
                    // result or the exception already in flight.
                    try
                    {
                        // The hook is an optional SQL template. A blank statement skips it;
                        // otherwise it runs with the order id bound as OrderId.
                        var query = ConfigurationManager.SqlTemplates.GetQuery("Hooks", "OnPlaceOrder", SqlCommandType.Query);
                        if (!query.Statement.IsNullOrEmptyAfterTrim())
                        {
                            var cnt = DbContext.Connection.ExecuteNonQuery(query.Statement, new { OrderId = incomingOrder.Id });
                            log.DebugFormat("Hook OnPlaceOrder executed. Affected records: {0}", cnt);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("Could not process hook 'OnPlaceOrder'.", ex);
                    }
                    // The protocol is archived only when ShouldArchiveOrders is on, and after the
                    // final save so it includes every entry.
                    if (ConfigurationManager.Settings.BookingOptions.ShouldArchiveOrders)
                    {
                        OrderRepository.SaveProtocol(DbContext, incomingOrder);
                    }
                    // Because it sits in the innermost finally, LastOrder is stamped on every exit
                    // path, whether the booking succeeds or fails.
                    State.LastOrder = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Builds a read-only JWT for the order's user account that expires one month from local
        /// now. A missing session is replaced by a new one, and the session passed in is modified
        /// in place. A blank ClientId falls back to the configured upload user name.
        /// </summary>
        private string CreateReadonlyToken(InternalOrder incomingOrder, SessionData session)
        {
            if (session == null)
            {
                session = new SessionData();
            }
            if (string.IsNullOrWhiteSpace(session.ClientId))
            {
                session.ClientId = ConfigurationManager.Settings.ExportOptions.UploadUserName;
            }
            // A blank user name is replaced by "ID_" plus the account id. For example, account id
            // 42 gives the user name ID_42.
            if (!incomingOrder.UserAccount.UserName.IsNullOrEmpty())
            {
                session.UserName = incomingOrder.UserAccount.UserName;
            }
            else
            {
                // Replace login name "ID_0" (can be seen as URL):
                session.UserName = "ID_" + incomingOrder.UserAccount.Id; 
            }
            // Add credentials to session token:
            session.UserAccountId = incomingOrder.UserAccount.Id; 
            // The same State.VendorId goes both into the session and into the token call below.
            session.VendorId = State.VendorId;
            return JwtHelper.CreateUserSession(incomingOrder.UserAccountId, State.VendorId, DateTime.Now.AddMonths(1), session, UserAccountRole.UserReadonly);
        }


        /// <summary>
        /// Reminders are scheduled only for orders that have both a pending e-payment and fees, and
        /// both mails carry the HasOutstandingPayments condition. The first reminder is due
        /// GetPaymentReminderDelay minutes from now. The last reminder is due
        /// RevisitReservationAfterDays minus two days from now.
        /// </summary>
        private void CreateEpaymentNotifications(InternalOrder incomingOrder, BookingConfirmationMailContext dataContext)
        {
            if (incomingOrder.HasPendingEpayment && incomingOrder.HasFees)
            {
                var sendEmail = new SendEmail
                {
                    Culture = incomingOrder.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                    TemplateName = "epayment_reminder.tmpl",
                    DataContext = dataContext,
                    DataContextType = typeof(BookingConfirmationMailContext),
                    DataContextId = incomingOrder.Id,
                    DueDate = DateTime.Now.AddMinutes(GetPaymentReminderDelay(incomingOrder)),
                    Condition = SendCondition.HasOutstandingPayments
                };
                AsyncEmailService.SendAsync(sendEmail);
                var delta = ConfigurationManager.Settings.BookingOptions.RevisitReservationAfterDays;
                // A setting of 0 means the default of 7 days, so by default the last reminder is
                // due after 5 days.
                if (delta == 0)
                {
                    delta = 7;
                }
                // Settings of 2 or less, including negative values, send no last reminder. For
                // example, a setting of 10 gives a DueDate 8 days from now.
                if (delta > 2)
                {
                    delta = delta - 2;
                    sendEmail = new SendEmail
                    {
                        Culture = incomingOrder.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                        TemplateName = "epayment_last_reminder.tmpl",
                        DataContext = dataContext,
                        DataContextType = typeof(BookingConfirmationMailContext),
                        DataContextId = incomingOrder.Id,
                        DueDate = DateTime.Now.AddDays(delta),
                        Condition = SendCondition.HasOutstandingPayments
                    };
                    AsyncEmailService.SendAsync(sendEmail);
                }
            }
        }

        /// <summary>
        /// Returns 0 minutes unless the order has a pending e-payment and fees. In that case it
        /// returns the configured reminder delay, with zero or negative values replaced by 15.
        /// </summary>
        private int GetConfirmationDelay(InternalOrder incomingOrder)
        {
            int delay = 0;
            if (incomingOrder.HasPendingEpayment && incomingOrder.HasFees)
            {
                delay = ConfigurationManager.Settings.NotificationOptions.SendPaymentReminderDelayMin;
                if (delay <= 0)
                {
                    delay = 15;
                }
            }
            return delay;
        }
        /// <summary>
        /// The base is the configured minutes, with zero or negative values replaced by 15. With an
        /// order, the confirmation delay is added: a base of 20 gives 40 for a pending e-payment
        /// with fees and 20 otherwise. Without an order the base is doubled, so 20 becomes 40.
        /// CreateEpaymentNotifications calls this only for the pending-and-fees case, so it always
        /// gets twice the base.
        /// </summary>
        private int GetPaymentReminderDelay(InternalOrder incomingOrder = null)
        {
            int delay = ConfigurationManager.Settings.NotificationOptions.SendPaymentReminderDelayMin;
            if (delay <= 0)
            {
                delay = 15;
            }
            if (incomingOrder != null)
            {
                delay += GetConfirmationDelay(incomingOrder);
            }
            else
            {
                delay *= 2;
            }
            return delay;
        }
        /// <summary>
        /// Does nothing unless an order exists, has payment details, is not a reservation request,
        /// and either has fees or matches the WaitingList check. Missing MandateOptions then
        /// throws. A debit order with a bank account either reuses a valid mandate or follows the
        /// auto-create and request settings. A bank-transfer order may reserve a recurring mandate
        /// id for the billing recipient.
        /// </summary>
        private void CheckSepaMandate(InternalOrder internalOrder)
        {
            if (internalOrder != null && internalOrder.PaymentDetails != null && !internalOrder.IsReservationRequest())
            {
                if  (internalOrder.HasFees || internalOrder.HasRegistrationLevel(OrderDetailType.Course, RegistrationLevel.WaitingList, RegistrationLevel.WaitingList))
                {
                    if (ConfigurationManager.Settings.MandateOptions == null)
                    {
                        throw new InvalidOperationException(Localization.Booking.MandateOptionsMissing);
                    }
                    else if (internalOrder.PaymentDetails.PaymentMethod == PaymentMethod.debit && internalOrder.BankAccount != null)
                    {
                        if (MandateRepository.HasValidMandate(DbContext, internalOrder.BankAccount))
                        {
                            log.DebugFormat("Mandate for bank account '{0}' already exists.", internalOrder.BankAccount);
                            internalOrder.AddProtocol(Localization.Booking.BankMandateExistsHeader, Localization.Booking.BankMandateExistsBody.Fmt(internalOrder.BankAccount, internalOrder.BankAccount.MandateId), "ignore.booking.mandate", ProtocolRecipient.Admin);
                            // When extension is enabled, the stored mandate's expiry is moved to
                            // the SEPA expiry computed from today.
                            if (ConfigurationManager.Settings.MandateOptions.ExtendMandateOnRegistration == ExtendMandateOptions.Enabled)
                            {
                                MandateRepository.ExtendExpiryDate(DbContext, internalOrder.BankAccount, DateTime.Today.ComputeSepaMandateExpiry());
                            }
                        }
                        else
                        {
                            // auto-create
                            switch (ConfigurationManager.Settings.MandateOptions.AutoCreateMandate)
                            {
                                // Only DirectDebit and InvoiceRecipient create a mandate; any
                                // other setting leaves MandateCreated unchanged.
                                case MandateType.DirectDebit:
                                    internalOrder.MandateCreated = MandateRepository.CreateMandate(DbContext, internalOrder, MandateType.DirectDebit);
                                    break;
                                case MandateType.InvoiceRecipient:
                                    internalOrder.MandateCreated = MandateRepository.CreateMandate(DbContext, internalOrder, MandateType.InvoiceRecipient);
                                    break;
                                default:
                                    break;
                            }
                            // request mandate
                            switch (ConfigurationManager.Settings.MandateOptions.RequestMandate)
                            {
                                case MandateType.None:
                                    break;
                                // The request call receives the DontSendMailMandateRequest option,
                                // and its result is stored in MandateRequested.
                                case MandateType.DirectDebit:
                                    internalOrder.MandateRequested = MandateRepository.RequestMandate(DbContext, internalOrder, MandateType.DirectDebit, ConfigurationManager.Settings.MandateOptions.DontSendMailMandateRequest);
                                    break;
                                case MandateType.InvoiceRecipient:
                                    internalOrder.MandateRequested = MandateRepository.RequestMandate(DbContext, internalOrder, MandateType.InvoiceRecipient, ConfigurationManager.Settings.MandateOptions.DontSendMailMandateRequest);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    // reserve recurring mandates:
                    if (ConfigurationManager.Settings.MandateOptions.ElicitSepaMandateFromInvoiceRecipient && internalOrder.PaymentDetails.PaymentMethod == PaymentMethod.banktransfer && internalOrder.BillingRecipientPerson != null)
                    {
                        // This branch needs banktransfer while the one above needs debit, so for a
                        // given order only one of them can set MandateRequested.
                        internalOrder.MandateRequested = MandateRepository.ReserveRecurringMandateId(DbContext, internalOrder.BillingRecipientPerson);
                    }
                }
            }
        }
        /// <summary>
        /// On failure this marks the order failed, records the error, notifies, saves, archives and
        /// stamps LastOrder, then rethrows with throw, which keeps the original stack trace. If the
        /// notification itself throws, the finally still saves, but that newer exception propagates
        /// instead of the original.
        /// </summary>
        public UserAccount SearchOrCreateUser(InternalOrder internalOrder)
        {
            try
            {
                return SearchHelper.SearchOrCreateUser(DbContext, internalOrder);
            }
            catch (Exception ex)
            {
                log.Error("Could not search user: " + ex.Message, ex);
                internalOrder.BookingStatus = BookingStatus.Failed;
                internalOrder.AddBookingError("SearchOrCreateUserError", ex.Message, ex.StackTrace);
                try
                {
                    var sendEmail = new SendEmail
                    {
                        Culture = internalOrder.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                        TemplateName = internalOrder.GetLogTemplate(),
                        DataContext = internalOrder.CreateBookingNotificationDataContext(ConfigurationManager.Settings.NotificationOptions),
                        DataContextType = typeof(BookingConfirmationMailContext),
                        DataContextId = internalOrder.Id
                    };
                    NotificationManager.Notify($"error.booking.log.{internalOrder.ConcatTags()}", Localization.Booking.BookingErroneousHeader, Localization.Booking.BookingErroneousBody.Fmt(internalOrder.Tan, internalOrder.UserAccountPerson), sendEmail);
                    internalOrder.AddProtocol(Localization.Booking.BookingProtocolSentHeader, Localization.Booking.BookingProtocolSentBody, "error.booking.log", ProtocolRecipient.Admin);
                }
                finally
                {
                    OrderRepository.SaveOrder(DbContext, internalOrder);
                    if (ConfigurationManager.Settings.BookingOptions.ShouldArchiveOrders)
                    {
                        OrderRepository.SaveProtocol(DbContext, internalOrder);
                    }
                    State.LastOrder = DateTime.Now;
                }               
                throw;
            }
        }
        #endregion Editing Methods

        #region Public services

        #region Instant Booking
        /// <summary>
        /// The request must contain an order with a user account id, and that account must exist,
        /// otherwise the method throws before any processing. The order, the stored order found by
        /// OrderId, and a one-shot transaction are then passed to ProcessOrder under the lock, so
        /// only one caller holding that lock processes an order at a time.
        /// </summary>
        [LogRequest]
        [RequireDbFilter]
        public PlaceOrderResponse Any(AlterOrder request)
        {
            if (request.Order == null)
            {
                throw new ArgumentException(Localization.Booking.OrderMissingBody);
            }
            if (request.Order.UserAccountId.IsEmpty())
            {
                throw new ArgumentException(Localization.Booking.UserAccountMissingBody);
            }
            var userAccount = UserAccountRepository.GetUserAccountById(DbContext, request.Order.UserAccountId);
            log.DebugFormat("User account retrieved from database"); 
            if (userAccount == null)
            {
                throw new UserAccountNotFoundException(Localization.Booking.UserAccountNotFoundBody.Fmt(request.Order.UserAccountId));
            }
            var internalOrder = InternalOrder.Create(userAccount, request.Order, request.Order.Guest, request.OneWay);
            var persistedOrder = OrderRepository.GetOrder(DbContext, (InternalOrder x) => x.OrderId == request.Order.OrderId);
            // A request Rollback of true always forces a rollback. A value of false or no value
            // falls back to the test settings, so a request cannot switch off rollback when
            // RollbackRegistrations is on. A null TestOptions means no rollback.
            var rollback = request.Order.Rollback.HasValue && request.Order.Rollback.Value ? true : (ConfigurationManager.Settings.TestOptions == null ? false : ConfigurationManager.Settings.TestOptions.RollbackRegistrations);
            lock(s_orderSyncLock) 
            { 
                // Rollback mode asks for a RequireNew scope, while normal mode uses a Nested one.
                using (var transaction = DbContext.BeginTransaction(rollback ? DbTransactionScope.RequireNew : DbTransactionScope.Nested))
                {
                    var result = ProcessOrder(internalOrder, null, persistedOrder);
                    if (rollback)
                    {
                        transaction.Rollback();
                        log.Warn("TESTMODE-Order has been rolled back.");
                    }
                    else
                    {
                        transaction.Commit();
                    }
                    // In rollback mode the caller still receives the full processing result even
                    // though the database work has been discarded.
                    return result;
                }
            }
        }
        
        #endregion Instant Booking

        #endregion Public services
    }
}

/*
 * Runs one booking request end to end. A pending e-payment can first turn plain bookings into
 * reservation requests, temporary ids are then replaced, and the order is validated. A rejected
 * order returns at once, and only a failed one-way order is logged and saved. An accepted order is
 * saved and then processed inside a write transaction: bank account, agreements, booking rows,
 * links, reservation follow-ups, coupons, payment, attachments and mails, then commit. Any
 * exception marks the order Failed and is rethrown. The finally blocks always send the log
 * notification, save both orders, run the OnPlaceOrder hook and record the time.
 */
namespace cyvivan.Connect.ServiceInterface {
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Web;
    using ServiceStack;
    using ServiceStack.OrmLite;
    using cyvivan.Connect.ServiceModel;
    using ListExtensions = cyvivan.Connect.ServiceModel.ListExtensions;

    public partial class BookingService : ServiceBase {

        /// <summary>
        /// existingOrder is the stored version of the order when one exists; it is used to spot
        /// reservation requests and confirmations and is saved again at the end. incomingOrder is
        /// changed in place throughout, and every protocol entry and status change made here ends
        /// up in the response and in the final save.
        /// </summary>
        private PlaceOrderResponse ProcessOrder(InternalOrder incomingOrder, SessionData session, InternalOrder existingOrder = null) {
            // The downgrade happens only when an e-payment is pending, the setting requires a
            // reservation, the order is not cancelling a reservation, and it has order details.
            if (incomingOrder.HasPendingEpayment
                && ConfigurationManager.Settings.BookingOptions.EpaymentRequiresReservation
                && !BookingExtensions.IsReservationCancellation(incomingOrder)
                && OperationsExtensions.NotNullOrEmpty(incomingOrder.OrderDetails)) {
                // Only details that are not already reservations are changed. Each one becomes a
                // reservation request, and only its attendants with level Normal move to
                // Reservation; waiting-list or other levels keep their value.
                foreach (InternalOrderDetail orderDetail in incomingOrder.OrderDetails.Where(x => !BookingExtensions.IsReservation<InternalOrderDetail, InternalAttendant>(x))) {
                    orderDetail.ReservationMode = ReservationMode.Request;
                    if (OperationsExtensions.NotNullOrEmpty(orderDetail.Attendants)) {
                        foreach (InternalAttendant attendant in orderDetail.Attendants.Where(x => x.RegistrationLevel == RegistrationLevel.Normal)) {
                            attendant.RegistrationLevel = RegistrationLevel.Reservation;
                        }
                    }
                }
                // The warning goes to all recipients, so the customer also learns that the booking
                // was turned into a reservation.
                OrderStatusExtensions.AddProtocol(incomingOrder, Localization.Booking.EpaymentRequiresReservationHeader, Localization.Booking.EpaymentRequiresReservationBody, "warn.booking.epayment.downgradeToReservation", ProtocolRecipient.All);
            }

            // Temporary ids are replaced before ValidateOrder runs, so validation and every later
            // save work with the replaced ids.
            TmpIdsRepository.ReplaceTmpIds<InternalOrderDetail, InternalAttendant>(incomingOrder, incomingOrder.UserAccount);
            ValidateOrder(incomingOrder, existingOrder, true);

            // Invalid orders are always rejected, while PartiallyInvalid rejects only orders that
            // are not one-way. For example, a one-way order with status PartiallyInvalid skips
            // this block and is booked, while the same status on a normal order returns here.
            if (incomingOrder == null
                || incomingOrder.ValidationStatus == ValidationStatus.Invalid
                || !incomingOrder.OneWay && incomingOrder.ValidationStatus == ValidationStatus.PartiallyInvalid) {
                // A rejected order that is not one-way is returned unchanged, with no protocol,
                // mail or save, and its errors reach the caller through ToResponseStatus. A
                // one-way order gets a Failed status, protocol entries and a log mail as well.
                if (incomingOrder.OneWay) {
                    incomingOrder.BookingStatus = BookingStatus.Failed;
                    OrderStatusExtensions.AddBookingError(incomingOrder, "BookingNotCompleteError", "executeBooking-oneway", "Oneway-Booking is not complete because validation failed.");
                    OrderStatusExtensions.AddProtocol(incomingOrder, Localization.Booking.OneWayValidationErrorHeader, Localization.Booking.OneWayValidationErrorBody.Fmt(incomingOrder.Tan, incomingOrder.UserAccount), "error.booking.validation", ProtocolRecipient.All);

                    // Errors on the order and on each order detail are gathered into one array,
                    // and Safe() lets a missing list count as empty.
                    ResponseError[] validationErrors = incomingOrder.ValidationErrors.Safe()
                        .Union(incomingOrder.OrderDetails.Safe().SelectMany(od => od.ValidationErrors.Safe()))
                        .ToArray();
                    foreach (ResponseError error in validationErrors) {
                        OrderStatusExtensions.AddProtocol(incomingOrder, Localization.Booking.OneWayValidationErrorDetailsHeader.Fmt(error.ErrorCode), error.Message, "error.booking.validation", ProtocolRecipient.All);
                    }

                    // Uses the order's culture, or the global default culture when the order has
                    // none, and the template and data context of a booking log.
                    SendEmail logMail = new SendEmail {
                        Culture = incomingOrder.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                        TemplateName = "booking_log.tmpl",
                        DataContext = DataContextExtensions.CreateBookingNotificationDataContext(incomingOrder, ConfigurationManager.Settings.NotificationOptions),
                        DataContextType = typeof(BookingConfirmationMailContext),
                        DataContextId = incomingOrder.Id
                    };
                    // The routing key is the error prefix followed by the tags
                    // BookingExtensions.ConcatTags builds for this order.
                    NotificationExtensions.Notify(NotificationManager, "error.booking.validation." + BookingExtensions.ConcatTags(incomingOrder), logMail);

                    // When the test options roll back registrations, the failed one-way order is
                    // not stored.
                    if (ConfigurationManager.Settings.TestOptions == null || !ConfigurationManager.Settings.TestOptions.RollbackRegistrations) {
                        OrderRepository.SaveOrder(DbContext, incomingOrder);
                    }
                }
                // This return happens before the try block, so the finally blocks further down do
                // not run for rejected orders.
                return new PlaceOrderResponse {
                    Order = incomingOrder.ToOrder(false),
                    UserAccount = incomingOrder.UserAccount,
                    ResponseStatus = incomingOrder.ToResponseStatus()
                };
            }

            // When a reservation is being confirmed for an order that has sub-modules, each
            // confirmed detail passes its new level on to its sub-details.
            if (incomingOrder != null && existingOrder != null && BookingExtensions.IsReservationConfirmation(incomingOrder)) {
                if (incomingOrder.OrderDetails.Any(o => !OperationsExtensions.IsNullOrEmpty<InternalOrderDetail>(o.NonEmptySubModules))) {
                    foreach (InternalOrderDetail confirmedDetail in incomingOrder.OrderDetails.Where(o => o.ReservationMode == ReservationMode.Confirmation)) {
                        if (confirmedDetail.HasAttendants) {
                            // The first attendant's level counts for the whole detail. For
                            // example, if it is WaitingList, every attendant of every sub-detail
                            // with attendants is set to WaitingList too; other levels leave the
                            // sub-details as they are.
                            RegistrationLevel newRegistrationLevel = confirmedDetail.Attendants[0].RegistrationLevel;
                            if (newRegistrationLevel == RegistrationLevel.WaitingList || newRegistrationLevel == RegistrationLevel.Normal) {
                                foreach (InternalOrderDetail subDetail in BookingExtensions.GetSubOrderDetails(confirmedDetail).Where(o => o.HasAttendants)) {
                                    subDetail.Attendants.ForEach(a => a.RegistrationLevel = newRegistrationLevel);
                                }
                            }
                        }
                    }
                }
            }

            try {
                // The export target is stored on the order before the first save, outside the
                // transaction opened next.
                incomingOrder.WS_InstanceId = ConfigurationManager.Settings.ExportOptions.ExportTarget;
                OrderRepository.SaveOrder(DbContext, incomingOrder);

                // Nothing in this block is committed until transaction.Commit near the end. An
                // exception before that point leaves the transaction uncommitted and goes to the
                // catch below.
                using (IDbTransaction transaction = DbContext.BeginTransaction(DbTransactionScope.Write)) {
                    // The bank account is only considered when bank handling is not Ignore, the
                    // order is not a reservation request, it has fees and it names a bank account.
                    if (ConfigurationManager.Settings.BookingOptions.BankHandlingMode != BankHandlingMode.Ignore
                        && !BookingExtensions.IsReservationRequest(incomingOrder)
                        && incomingOrder.HasFees
                        && incomingOrder.BankAccount != null) {
                        // Guests, and accounts whose chosen bank account has SortIndex above 1,
                        // try to make that account the main one. A failure is only logged and does
                        // not stop the booking.
                        if (incomingOrder.Guest || incomingOrder.BankAccount.SortIndex > 1) {
                            ValidationResult bankResult = UserAccountRepository.TrySetMainBankAccount(DbContext, incomingOrder.UserAccount, incomingOrder.BankAccount, true);
                            if (!bankResult.Valid) {
                                log.Info(StringHelper.WithDefault(bankResult.Reason, string.Format("Could not replace main bank with {0}.", incomingOrder.BankAccount)));
                            } else {
                                OrderStatusExtensions.AddProtocol(incomingOrder, Localization.Booking.ReplacedMainBankAccountHeader, Localization.Booking.ReplacedMainBankAccountBody.Fmt(incomingOrder.BankAccount, incomingOrder.UserAccountPerson), "warn.booking.bankaccount.new_main", ProtocolRecipient.Admin);
                            }
                        }
                    }

                    // The newsletter-by-post flag counts only when the target system is LISSY. A
                    // new agreements container marked for update is built, and only the flags that
                    // are set are copied into it, so a false flag stays at the container's
                    // default.
                    if (incomingOrder.Newsletter
                        || incomingOrder.PrivacyPolicy
                        || incomingOrder.NewsletterPostal && ConfigurationManager.Settings.TargetSystemOptions.TargetType == TargetSystemEnum.LISSY) {
                        incomingOrder.UserAccount.Agreements = new AgreementsContainer { DbChangeAction = DbChangeAction.update };
                        if (incomingOrder.Newsletter) {
                            incomingOrder.UserAccount.Agreements.Newsletter = incomingOrder.Newsletter;
                        }
                        if (incomingOrder.NewsletterPostal && ConfigurationManager.Settings.TargetSystemOptions.TargetType == TargetSystemEnum.LISSY) {
                            incomingOrder.UserAccount.Agreements.NewsletterPostal = incomingOrder.NewsletterPostal;
                        }
                        if (incomingOrder.PrivacyPolicy) {
                            incomingOrder.UserAccount.Agreements.PrivacyPolicy = incomingOrder.PrivacyPolicy;
                        }
                        // An error while saving agreements is logged and swallowed, so it never
                        // fails the booking.
                        try {
                            NewsletterService.SaveAgreements(DbContext, incomingOrder.UserAccount);
                        } catch (Exception agreementsError) {
                            log.Error("Fehler beim Speichern der Agreements während der Buchung", agreementsError);
                        }
                    }

                    if (incomingOrder.Survey != SurveyEnum.None) {
                        UserAccountRepository.SaveSurvey(DbContext, incomingOrder.UserAccountPerson, incomingOrder.Survey);
                    }

                    // BookingRepository.ProcessOrder writes the booking itself.
                    // AggregateBookingStatus then sets the order's BookingStatus, which the
                    // coupon, promotion and mail steps below test against Failed and Completed.
                    BookingRepository.ProcessOrder(DbContext, incomingOrder);
                    incomingOrder.AggregateBookingStatus();
                    OrderStatusExtensions.AddProtocol(incomingOrder, Localization.Booking.BookingCompleteHeader, Localization.Booking.BookingCompleteBody.Fmt(incomingOrder, incomingOrder.UserAccount), "success.booking.complete", ProtocolRecipient.Admin);

                    // The token is created before the links are built so that each link can carry
                    // it.
                    if (BookingExtensions.MustGenerateToken(incomingOrder, session)) {
                        incomingOrder.Token = CreateReadonlyToken(incomingOrder, session);
                    }

                    // Existing query parameters of the confirmation link are kept, and orderId,
                    // userAccountId, culture and, if present, token are added or overwritten. For
                    // example, a query "a=1" for order 42 of account 7 in culture de becomes
                    // "a=1&orderId=42&userAccountId=7&culture=de". A link that cannot be parsed is
                    // left as it was and only a warning is logged.
                    if (!StringHelper.IsNullOrEmptyAfterTrim(incomingOrder.ConfirmationBaseLink)) {
                        try {
                            UriBuilder confirmationLink = new UriBuilder(incomingOrder.ConfirmationBaseLink);
                            NameValueCollection query = HttpUtility.ParseQueryString(confirmationLink.Query);
                            query["orderId"] = incomingOrder.OrderId.ToString();
                            query["userAccountId"] = incomingOrder.UserAccountId.ToString();
                            query["culture"] = incomingOrder.Culture;
                            if (!string.IsNullOrWhiteSpace(incomingOrder.Token)) {
                                query["token"] = incomingOrder.Token;
                            }
                            confirmationLink.Query = query.ToString();
                            incomingOrder.ConfirmationBaseLink = confirmationLink.ToString();
                        } catch (UriFormatException linkError) {
                            log.Warn("Could not parse link to cart.", linkError);
                        }
                    }

                    // The cart link gets the same query parameters as the confirmation link, with
                    // the same handling of unparsable links.
                    if (!StringHelper.IsNullOrEmptyAfterTrim(incomingOrder.Link)) {
                        try {
                            UriBuilder cartLink = new UriBuilder(incomingOrder.Link);
                            NameValueCollection query = HttpUtility.ParseQueryString(cartLink.Query);
                            query["orderId"] = incomingOrder.OrderId.ToString();
                            query["userAccountId"] = incomingOrder.UserAccountId.ToString();
                            query["culture"] = incomingOrder.Culture;
                            if (!string.IsNullOrWhiteSpace(incomingOrder.Token)) {
                                query["token"] = incomingOrder.Token;
                            }
                            cartLink.Query = query.ToString();
                            incomingOrder.Link = cartLink.ToString();
                        } catch (UriFormatException linkError) {
                            log.Warn("Could not parse link to cart.", linkError);
                        }
                    }

                    // The payment link is only rewritten when there is an e-payment transaction
                    // with a link and the order already has a token.
                    if (incomingOrder.HasEpayment
                        && incomingOrder.PaymentDetails.EpaymentTransaction != null
                        && !StringHelper.IsNullOrEmptyAfterTrim(incomingOrder.PaymentDetails.EpaymentTransaction.Link)
                        && !string.IsNullOrWhiteSpace(incomingOrder.Token)) {
                        try {
                            UriBuilder paymentLink = new UriBuilder(incomingOrder.PaymentDetails.EpaymentTransaction.Link);
                            NameValueCollection query = HttpUtility.ParseQueryString(paymentLink.Query);
                            query["orderId"] = incomingOrder.OrderId.ToString();
                            query["userAccountId"] = incomingOrder.UserAccountId.ToString();
                            query["culture"] = incomingOrder.Culture;
                            if (!string.IsNullOrWhiteSpace(incomingOrder.Token)) {
                                query["token"] = incomingOrder.Token;
                            }
                            paymentLink.Query = query.ToString();
                            incomingOrder.PaymentDetails.EpaymentTransaction.Link = paymentLink.ToString();
                        } catch (UriFormatException linkError) {
                            log.Warn("Could not parse link to cart.", linkError);
                        }
                    }

                    // Reservation requests get a follow-up only when a revisit action is
                    // configured. A setting of 0 days is treated as 7.
                    if (BookingExtensions.IsReservationRequest(incomingOrder)
                        && ConfigurationManager.Settings.BookingOptions.RevisitReservationAction != AutoReservationMode.None) {
                        int revisitAfterDays = ConfigurationManager.Settings.BookingOptions.RevisitReservationAfterDays;
                        if (revisitAfterDays == 0) {
                            revisitAfterDays = 7;
                        }
                        foreach (InternalOrderDetail orderDetail in incomingOrder.OrderDetails) {
                            // Each detail's seat is held until now plus the day count.
                            orderDetail.HoldReservationTill = DateTime.Now.AddDays(revisitAfterDays);
                            log.DebugFormat("Seat in course {0} will be held till {1}.", orderDetail.Course, orderDetail.HoldReservationTill);
                        }
                        // The follow-up fires one day after the hold ends. For example, 3
                        // configured days hold the seat until now plus 3 days and schedule the
                        // check for now plus 4 days; 0 configured days give 7 and 8.
                        revisitAfterDays++;

                        // Notify mode schedules a check mail for the due date, sent only if the
                        // order is unchanged by then. Every other mode publishes an
                        // AutoConfirmReservation message whose Cancel flag is set only for Cancel
                        // mode.
                        if (ConfigurationManager.Settings.BookingOptions.RevisitReservationAction == AutoReservationMode.Notify) {
                            SendEmail checkMail = new SendEmail {
                                Culture = incomingOrder.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                                TemplateName = "reservation_check_log.tmpl",
                                DataContext = DataContextExtensions.CreateBookingNotificationDataContext(incomingOrder, ConfigurationManager.Settings.NotificationOptions),
                                DataContextType = typeof(BookingConfirmationMailContext),
                                DataContextId = incomingOrder.Id,
                                DueDate = DateTime.Now.AddDays(revisitAfterDays),
                                Condition = SendCondition.OrderUnchanged
                            };
                            NotificationExtensions.Notify(NotificationManager, "check.confirmation.booking.log." + BookingExtensions.ConcatTags(incomingOrder), Localization.Booking.CheckReservationHeader, Localization.Booking.CheckReservationBody.Fmt(incomingOrder.Tan, incomingOrder.UserAccountPerson), checkMail);
                        } else {
                            AutoConfirmReservation autoConfirm = new AutoConfirmReservation {
                                OrderId = incomingOrder.OrderId,
                                DueDate = DateTime.Now.AddDays(revisitAfterDays),
                                Cancel = ConfigurationManager.Settings.BookingOptions.RevisitReservationAction == AutoReservationMode.Cancel
                            };
                            LocalMessageClient.Publish<AutoConfirmReservation>(autoConfirm, null);
                        }
                    } else if (BookingExtensions.IsReservationRequest(existingOrder)) {
                        incomingOrder.Token = null;
                        existingOrder.Token = null;
                    }

                    // Confirming or cancelling a reservation edits the AutoConfirmReservation
                    // message still pending for this order. When partial confirmation is allowed,
                    // this happens only for a confirmation that completes the reservation, and a
                    // cancellation leaves the message alone.
                    if (BookingExtensions.IsReservationConfirmation(incomingOrder) || BookingExtensions.IsReservationCancellation(incomingOrder)) {
                        if (ConfigurationManager.Settings.BookingOptions.AllowPartialReservationConfirmation) {
                            if (BookingExtensions.IsReservationConfirmation(incomingOrder)) {
                                InternalOrder confirmedOrder = incomingOrder;
                                // If some course attendants are Skip, the incoming order is only
                                // part of the reservation, so the stored order is reloaded to
                                // check whether the reservation is complete.
                                if (incomingOrder.HasRegistrationLevel(OrderDetailType.Course, new[] { RegistrationLevel.Skip })) {
                                    confirmedOrder = OrderRepository.GetOrder(DbContext, x => x.OrderId == incomingOrder.OrderId);
                                }
                                if (confirmedOrder != null && BookingExtensions.IsReservationComplete(confirmedOrder)) {
                                    LocalMessageClient.EditPendingMessage<AutoConfirmReservation>(x => x.OrderId == incomingOrder.OrderId, null, null);
                                }
                            }
                        } else {
                            LocalMessageClient.EditPendingMessage<AutoConfirmReservation>(x => x.OrderId == incomingOrder.OrderId, null, null);
                        }

                        // A reservation cancellation also removes the e-payment reminders for the
                        // order.
                        if (BookingExtensions.IsReservationCancellation(incomingOrder)) {
                            BookingConfirmationMailContext cancellationContext = DataContextExtensions.CreateBookingNotificationDataContext(incomingOrder, ConfigurationManager.Settings.NotificationOptions);
                            RemoveEpaymentReminders(incomingOrder.Id, cancellationContext);
                        }
                    }

                    CheckSepaMandate(incomingOrder);

                    // Coupons are charged and promotions marked as used only when
                    // AggregateBookingStatus did not set Failed.
                    if (incomingOrder.BookingStatus != BookingStatus.Failed && OperationsExtensions.NotNullOrEmpty(incomingOrder.RedeemedCoupons)) {
                        CouponRepository.PayWithCoupons(DbContext, incomingOrder);
                    }
                    if (incomingOrder.BookingStatus != BookingStatus.Failed && OperationsExtensions.NotNullOrEmpty(incomingOrder.RedeemedPromotions)) {
                        PromotionUsageRepository.MarkPromotionUsage(DbContext, incomingOrder);
                    }

                    AcceptEpaymentResult epaymentResult = null;
                    if (incomingOrder.HasIncomingEpayment) {
                        // The accepted payment is tied to the stored order's Id when there is one,
                        // otherwise to the incoming order's Id.
                        long epaymentOrderId = existingOrder != null ? existingOrder.Id : incomingOrder.Id;
                        epaymentResult = AcceptEpayment(incomingOrder, incomingOrder.PaymentDetails.EpaymentTransaction, false, epaymentOrderId, false);
                    }

                    // Each attendant of a coupon detail gets the coupons created for them, and
                    // each coupon takes its recipient, motif and dynamic data from the detail.
                    foreach (InternalOrderDetail orderDetail in BookingExtensions.GetOrderDetailsOfType(incomingOrder, OrderDetailType.Coupon)) {
                        foreach (InternalAttendant attendant in orderDetail.Attendants) {
                            attendant.Coupons = CouponRepository.CreateCoupon(DbContext, incomingOrder, orderDetail, attendant)
                                .Select(c => {
                                    c.Recipient = orderDetail.CouponRecipient;
                                    c.Motif = orderDetail.CouponMotif;
                                    c.DynamicData = orderDetail.CouponDynamicData;
                                    return c;
                                })
                                .ToList();
                        }
                    }

                    // An attachment whose file already exists is only logged in the protocol. Any
                    // other attachment is persisted first, and a failure there adds a
                    // missing-attachment warning instead of failing the booking.
                    if (!ServiceStack.ListExtensions.IsNullOrEmpty(incomingOrder.Attachments)) {
                        foreach (AttachmentInfo attachment in incomingOrder.Attachments) {
                            if (!string.IsNullOrEmpty(attachment.FullPath) && File.Exists(attachment.FullPath)) {
                                OrderStatusExtensions.AddProtocol(incomingOrder, "Anhang", string.Format("Der Anhang {0} wurde im Teilnehmer {1} gespeichert", attachment.Id, attachment.PersonId), "success.attachment.log", ProtocolRecipient.Admin);
                            } else {
                                try {
                                    UserAccountRepository.PersistAttachment(DbContext, attachment);
                                    OrderStatusExtensions.AddProtocol(incomingOrder, "Anhang", string.Format("Der Anhang {0} wurde im Teilnehmer {1} gespeichert", attachment.Id, attachment.PersonId), "success.attachment.log", ProtocolRecipient.Admin);
                                } catch (Exception attachmentError) {
                                    log.Warn("Fehler beim Speichern des Anhangs " + attachment.Id, attachmentError);
                                    OrderStatusExtensions.AddProtocol(incomingOrder, "Fehlender Anhang", "Der Anhang " + attachment.Id + " konnte nicht gefunden werden", "warn.attachment.missing", ProtocolRecipient.Admin);
                                }
                            }
                        }
                    }

                    // This one mail context is reused for the confirmation mail, the payment
                    // reminders and the per-coupon mails below.
                    BookingConfirmationMailContext mailContext = DataContextExtensions.CreateBookingNotificationDataContext(incomingOrder, ConfigurationManager.Settings.NotificationOptions);
                    if (BookingExtensions.ShouldSendConfirmationMail(this, incomingOrder)) {
                        // Without a recipient address the confirmation is skipped and only noted
                        // in the protocol.
                        if (string.IsNullOrWhiteSpace(mailContext.MailTo)) {
                            log.Info("User has no email => SKIP.");
                            OrderStatusExtensions.AddProtocol(incomingOrder, Localization.Booking.BookingConfirmationSkippedHeader, Localization.Booking.BookingConfirmationSkippedBody.Fmt(incomingOrder.UserAccountPerson), "warn.booking.confirmation.skip", ProtocolRecipient.Admin);
                        } else {
                            // The confirmation mail is scheduled that many minutes from now.
                            int confirmationDelay = GetConfirmationDelay(incomingOrder);
                            SendEmail confirmationMail = new SendEmail {
                                Culture = incomingOrder.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                                TemplateName = BookingExtensions.GetConfirmationTemplate(incomingOrder, epaymentResult != null && epaymentResult.CancelledReservationRequest),
                                DataContext = mailContext,
                                DataContextType = typeof(BookingConfirmationMailContext),
                                DataContextId = incomingOrder.Id,
                                DueDate = DateTime.Now.AddMinutes(confirmationDelay)
                            };
                            AsyncEmailService.SendAsync(confirmationMail);
                            if (BookingExtensions.ShouldSendConfirmationMailToSubAttendees(this)) {
                                ProcessBookingConfirmationForSubAttendees(incomingOrder, mailContext);
                            }
                            OrderStatusExtensions.AddProtocol(incomingOrder, Localization.Booking.BookingConfirmationSendHeader, Localization.Booking.BookingConfirmationSendBody.Fmt(mailContext.MailTo), "success.booking.confirmation", ProtocolRecipient.Admin);
                            // The confirmation has been queued, but an order whose status is not
                            // Completed still gets a booking error recorded.
                            if (incomingOrder.BookingStatus != BookingStatus.Completed) {
                                OrderStatusExtensions.AddBookingError(incomingOrder, "BookingStatusNotCompleteError", "executeBooking-try", "Booking is not complete but no exception was thrown.");
                            }
                        }
                    }

                    if (ConfigurationManager.Settings.NotificationOptions.SendPaymentReminder) {
                        CreateEpaymentNotifications(incomingOrder, mailContext);
                    }

                    // When coupons are delivered one per mail, each coupon gets its own mail and
                    // two protocol entries, one for creating it and one for sending it.
                    if (BookingExtensions.HasOrderDetailOfType(incomingOrder, OrderDetailType.Coupon)
                        && ConfigurationManager.Settings.NotificationOptions.CouponDeliveryMode == CouponDeliveryMode.SeperateMailPerCoupon) {
                        foreach (CouponDetailsConfirmationContext couponContext in DataContextExtensions.CreateCouponContext(mailContext)) {
                            OrderStatusExtensions.AddProtocol(incomingOrder, Localization.Coupon.CouponCreatedHeader, Localization.Coupon.CouponCreatedBody.Fmt(couponContext.Coupon.Number, couponContext.Attendant.Person), "success.coupon.generation", ProtocolRecipient.Admin);
                            AsyncEmailService.SendAsync(new SendEmail {
                                Culture = incomingOrder.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                                TemplateName = "coupon_confirmation.tmpl",
                                DataContext = couponContext,
                                DataContextType = typeof(CouponDetailsConfirmationContext),
                                DataContextId = incomingOrder.Id
                            });
                            OrderStatusExtensions.AddProtocol(incomingOrder, Localization.Coupon.CouponCodeDeliveredHeader, Localization.Coupon.CouponCodeDeliveredBody.Fmt(couponContext.Coupon.Number, couponContext.MailTo, couponContext.Attendant.Person), "success.booking.confirmation", ProtocolRecipient.Admin);
                        }
                    }

                    if (BookingExtensions.ShouldSendExternalConfirmationMail(this, incomingOrder)) {
                        // The confirming person is looked up in the user account first, then in
                        // the database, and is added to the account so the mail context can use
                        // it.
                        Person confirmationPerson = UserAccountExtensions.GetPerson<Person>(incomingOrder.UserAccount, incomingOrder.ConfirmationBy);
                        if (confirmationPerson == null) {
                            try {
                                confirmationPerson = UserAccountRepository.GetPersonById(DbContext, incomingOrder.ConfirmationBy);
                            } catch (Exception personError) {
                                // A failed lookup throws out of the transaction and goes to the
                                // catch below, which fails the whole booking.
                                throw new Exception(Localization.Booking.CouldNotFindConfirmationPerson.Fmt(incomingOrder.ConfirmationBy), personError);
                            }
                            UserAccountExtensions.AddPerson<Person>(incomingOrder.UserAccount, confirmationPerson);
                        }

                        ConfirmReservationContext confirmContext = DataContextExtensions.CreateConfirmReservationContext(incomingOrder);
                        AsyncEmailService.SendAsync(new SendEmail {
                            Culture = incomingOrder.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                            TemplateName = BookingExtensions.GetCyvivanTemplate(incomingOrder),
                            DataContext = confirmContext,
                            DataContextType = typeof(ConfirmReservationContext),
                            DataContextId = incomingOrder.Id
                        });
                        if (BookingExtensions.IsReservationConfirmation(incomingOrder)) {
                            OrderStatusExtensions.AddProtocol(incomingOrder, Localization.Booking.ReservationProcessedConfirmationSentHeader, Localization.Booking.ReservationProcessedConfirmationSentBody.Fmt(incomingOrder.ConfirmReservationPerson, confirmContext.MailTo), "success.booking.reservation.confirmation", ProtocolRecipient.Admin);
                        } else {
                            OrderStatusExtensions.AddProtocol(incomingOrder, Localization.Booking.ReservationRequestConfirmationSentHeader, Localization.Booking.ReservationRequestConfirmationSentBody.Fmt(incomingOrder.ConfirmReservationPerson, confirmContext.MailTo), "success.booking.reservation.request", ProtocolRecipient.Admin);
                        }
                    }

                    // Last-minute online access data is sent through a configured bulk mail job,
                    // one run per matching attendant. Any error here is logged and does not fail
                    // the booking.
                    if (ConfigurationManager.Settings.NotificationOptions.SendOnlineAccessDataLastMinute) {
                        try {
                            AttendantInfo[] lastMinuteInfos = BookingExtensions.GetAttendantInfos(incomingOrder).Where(IsLastMinuteOnlineAccess).ToArray();
                            if (!OperationsExtensions.IsNullOrEmpty<AttendantInfo>(lastMinuteInfos)) {
                                using (DisposableCtx<BulkNotificationService> bulkService = GetBulkMailService()) {
                                    foreach (AttendantInfo info in lastMinuteInfos) {
                                        CourseOnlineAccessData onlineAccess = info.OrderDetail.Course.OnlineAccess;
                                        // The job is found by the course's bulk mail name, with a
                                        // fixed default name, and an id column must be set on the
                                        // course's online access data.
                                        string bulkJobName = StringHelper.WithDefault(onlineAccess.BulkMailName, "Zugangsdaten Online-Kurse (Last-Minute)");
                                        string idColumn = onlineAccess.BulkMailInternalIdColumn;
                                        SendBulkMails bulkJob;
                                        if (!string.IsNullOrWhiteSpace(idColumn)
                                            && ListExtensions.TryGetFirstOrDefault(ConfigurationManager.Settings.NotificationOptions.BulkNotifications, j => j.Name.EqualsIgnoreCase(bulkJobName), out bulkJob)) {
                                            // Serialising and deserialising the configured job
                                            // gives a separate instance, so the changes below do
                                            // not affect the job in the settings. That instance is
                                            // limited to one real, unlogged run filtered on the
                                            // attendant's first internal registration id.
                                            SendBulkMails singleJob = bulkJob.ToJson().FromJson<SendBulkMails>();
                                            singleJob.Limit = 1;
                                            singleJob.TestRun = false;
                                            singleJob.TestRunOptions = null;
                                            singleJob.NoBulkLog = true;
                                            singleJob.SqlFilters = new List<ReportFilter> {
                                                new ReportFilter {
                                                    Name = idColumn,
                                                    Operator = ReportFilterOperator.equals,
                                                    Value = info.Attendant.InternalRegistrations.First().InternalId.ToString()
                                                }
                                            };
                                            SendBulkMailsResponse bulkResponse = bulkService.Value.Any(singleJob);
                                            // A count of 0 means nothing was sent for this
                                            // attendant, which is logged and noted in the
                                            // protocol.
                                            if (bulkResponse.Count > 0) {
                                                OrderStatusExtensions.AddProtocol(incomingOrder, Localization.Booking.OnlineAccessLastMinuteHeader, Localization.Booking.OnlineAccessLastMinuteBody.Fmt(info.OrderDetail?.Course, info.Attendant?.Person), "success.booking.mail.onlineaccess.sent", ProtocolRecipient.Admin);
                                            } else {
                                                log.Warn(string.Format("Bulk mail job could not send access information. Error count: {0}", bulkResponse.Errors));
                                                OrderStatusExtensions.AddProtocol(incomingOrder, Localization.Booking.OnlineAccessLastMinuteErrorHeader, Localization.Booking.OnlineAccessLastMinuteErrorBody.Fmt(info.OrderDetail?.Course, info.Attendant?.Person), "warn.booking.mail.onlineaccess.no_data", ProtocolRecipient.Admin);
                                            }
                                        } else {
                                            log.Warn(string.Format("Could not find bulk mail job ({0}) or id column ({1}). Online access data for course {2} could not be sent.", bulkJobName, idColumn, info.OrderDetail.Course));
                                        }
                                    }
                                }
                            }
                        } catch (Exception bulkError) {
                            log.Warn("Could not trigger bulk mails for registrations...", bulkError);
                        }
                    }

                    // Everything from the booking rows to the queued mails is committed together
                    // here. Steps after this point cannot roll it back.
                    transaction.Commit();

                    // With partial confirmation, attendants marked Skip in the incoming order are
                    // replaced by the matching stored attendant with the same InternalId in the
                    // same course. Unmatched ones stay as Skip.
                    if (ConfigurationManager.Settings.BookingOptions.AllowPartialReservationConfirmation
                        && BookingExtensions.IsReservationConfirmation(incomingOrder)
                        && incomingOrder.HasRegistrationLevel(OrderDetailType.Course, new[] { RegistrationLevel.Skip })) {
                        foreach (InternalOrderDetail incomingDetail in incomingOrder.OrderDetails.Where(sod => sod.HasRegistrationLevel(OrderDetailType.Course, new[] { RegistrationLevel.Skip }))) {
                            InternalOrderDetail existingDetail = existingOrder.OrderDetails.FirstOrDefault(d => d.CourseId == incomingDetail.CourseId);
                            if (existingDetail != null) {
                                for (int i = 0; i < incomingDetail.Attendants.Count; i++) {
                                    InternalAttendant incomingAttendant = incomingDetail.Attendants[i];
                                    if (incomingAttendant.RegistrationLevel == RegistrationLevel.Skip) {
                                        InternalAttendant existingAttendant = existingDetail.Attendants.FirstOrDefault(a => a.InternalId == incomingAttendant.InternalId);
                                        if (existingAttendant != null) {
                                            incomingDetail.Attendants[i] = existingAttendant;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The response is built before the finally blocks run, and those blocks save
                    // incomingOrder, so the swapped attendants are also what gets saved.
                    return new PlaceOrderResponse {
                        Order = incomingOrder.ToOrder(false),
                        UserAccount = incomingOrder.UserAccount,
                        StatusUpdates = GetCourseStatusList(incomingOrder)
                    };
                }
            } catch (Exception ex) {
                // The order is marked Failed and the exception is recorded as a booking error
                // before anything is rethrown, so the finally blocks log and save the failed
                // order.
                log.ErrorFormat("Unexpected error during booking processing: " + ex.Message, ex);
                incomingOrder.BookingStatus = BookingStatus.Failed;
                OrderStatusExtensions.AddBookingError(incomingOrder, "ExecuteBookingExceptionError", ex.Message, ex.StackTrace);
                ResponseStatus responseStatus = DtoUtils.ToResponseStatus(ex);
                // When the exception carries response errors, they are copied onto the order and a
                // cyvivanConnectException with its error code is thrown. Any other exception is
                // wrapped in a plain Exception.
                if (responseStatus != null && responseStatus.Errors != null) {
                    foreach (ResponseError error in responseStatus.Errors) {
                        OrderStatusExtensions.AddBookingError(incomingOrder, error);
                    }
                    OrderStatusExtensions.AddProtocol(incomingOrder, Localization.Booking.BookingErrorHeader, Localization.Booking.BookingErrorBody.Fmt(incomingOrder.Tan, incomingOrder.UserAccount, responseStatus.ErrorCode, responseStatus.Message), "error.booking.log", ProtocolRecipient.Admin);
                    throw new cyvivanConnectException(responseStatus.ErrorCode, Localization.Booking.RegistrationError, ex);
                }
                throw new Exception(Localization.Booking.RegistrationError, ex);
            } finally {
                try {
                    // This runs after success as well as after a rethrow. The status decides
                    // whether a success or an error notification is sent.
                    SendEmail logMail = new SendEmail {
                        Culture = incomingOrder.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                        TemplateName = BookingExtensions.GetLogTemplate(incomingOrder),
                        DataContext = DataContextExtensions.CreateBookingNotificationDataContext(incomingOrder, ConfigurationManager.Settings.NotificationOptions),
                        DataContextType = typeof(BookingConfirmationMailContext),
                        DataContextId = incomingOrder.Id
                    };

                    // Only Completed orders get a success notification, whose routing key and text
                    // depend on whether the order cancels a registration, cancels a reservation,
                    // confirms a reservation or is a normal booking.
                    if (incomingOrder.BookingStatus == BookingStatus.Completed) {
                        if (BookingExtensions.IsRegistrationCancellation(incomingOrder)) {
                            NotificationExtensions.Notify(NotificationManager, "success.booking.registration_cancellation.log." + BookingExtensions.ConcatTags(incomingOrder), Localization.Booking.RegistrationCancellationCompleteHeader, Localization.Booking.RegistrationCancellationCompleteBody.Fmt(incomingOrder.Tan, incomingOrder.UserAccountPerson), logMail);
                        } else if (BookingExtensions.IsReservationCancellation(incomingOrder)) {
                            NotificationExtensions.Notify(NotificationManager, "success.booking.reservation_cancellation.log." + BookingExtensions.ConcatTags(incomingOrder), Localization.Booking.ReservationCancellationCompleteHeader, Localization.Booking.ReservationCancellationCompleteBody.Fmt(incomingOrder.Tan, incomingOrder.UserAccountPerson), logMail);
                        } else if (BookingExtensions.IsReservationConfirmation(incomingOrder)) {
                            NotificationExtensions.Notify(NotificationManager, "success.booking.reservation_confirmation.log." + BookingExtensions.ConcatTags(incomingOrder), Localization.Booking.ReservationConfirmedHeader, Localization.Booking.ReservationConfirmedBody.Fmt(incomingOrder.Tan, incomingOrder.UserAccountPerson), logMail);
                        } else {
                            NotificationExtensions.Notify(NotificationManager, "success.booking.log." + BookingExtensions.ConcatTags(incomingOrder), Localization.Booking.BookingCompleteHeader, Localization.Booking.BookingCompleteBody.Fmt(incomingOrder.Tan, incomingOrder.UserAccountPerson), logMail);
                        }

                        if (OperationsExtensions.NotNullOrEmpty(incomingOrder.Attachments)) {
                            // The attachment log reuses the log mail's culture and data context.
                            // The Attach mode picks the attaching template, and every other mode
                            // uses the info template.
                            SendEmail attachmentMail = new SendEmail {
                                Culture = logMail.Culture,
                                DataContext = logMail.DataContext,
                                DataContextType = logMail.DataContextType,
                                DataContextId = logMail.DataContextId
                            };
                            switch (ConfigurationManager.Settings.NotificationOptions.OrderAttachmentLogMode) {
                                case OrderAttachmentLogMode.Attach:
                                    attachmentMail.TemplateName = "attachment_log.tmpl";
                                    break;
                                case OrderAttachmentLogMode.Info:
                                default:
                                    attachmentMail.TemplateName = "attachment_info_log.tmpl";
                                    break;
                            }
                            NotificationExtensions.Notify(NotificationManager, "attachment.log", Localization.Booking.BookingCompleteHeader, Localization.Booking.BookingCompleteBody.Fmt(incomingOrder.Tan, incomingOrder.UserAccountPerson), attachmentMail);
                        }

                        OrderStatusExtensions.AddProtocol(incomingOrder, Localization.Booking.BookingProtocolSentHeader, Localization.Booking.BookingProtocolSentBody, "success.booking.log", ProtocolRecipient.Admin);

                        string routingKeys;
                        // Changed person data is reported only when the setting is on and change
                        // tracking produces routing keys, which are appended to a fixed prefix.
                        if (ConfigurationManager.Settings.NotificationOptions.EnableUserAccountChangedNotification
                            && TrackChangesExtensions.ConcatChangedRoutingKeys<Person>(incomingOrder.UserAccount, out routingKeys)) {
                            routingKeys = "order.useraccount.changed" + routingKeys;
                            SendEmail changedMail = new SendEmail {
                                Culture = ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                                TemplateName = "useraccount_changed_log.tmpl",
                                DataContext = DataContextExtensions.CreateUserAccountChangedMailContext(incomingOrder.UserAccount, routingKeys),
                                DataContextType = typeof(UserAccountChangedMailContext),
                                DataContextId = incomingOrder.UserAccount.Id.ToInt()
                            };
                            NotificationExtensions.Notify(NotificationManager, routingKeys, Localization.Booking.BookingCompleteHeader, "User Account changed", changedMail);
                        }
                    } else {
                        NotificationExtensions.Notify(NotificationManager, "error.booking.log." + BookingExtensions.ConcatTags(incomingOrder), Localization.Booking.BookingErroneousHeader, Localization.Booking.BookingErroneousBody.Fmt(incomingOrder.Tan, incomingOrder.UserAccountPerson), logMail);
                        OrderStatusExtensions.AddProtocol(incomingOrder, Localization.Booking.BookingProtocolSentHeader, Localization.Booking.BookingProtocolSentBody, "error.booking.log", ProtocolRecipient.Admin);
                    }
                } finally {
                    // This inner finally saves the incoming and stored orders even when sending a
                    // notification above throws.
                    OrderRepository.SaveOrder(DbContext, incomingOrder);
                    if (existingOrder != null) {
                        OrderRepository.SaveOrder(DbContext, existingOrder);
                    }

                    try {
                        // The hook is an SQL statement from the templates, run with the order Id
                        // as a parameter when it is not blank. Hook errors are only logged.
                        SqlCommand hook = ConfigurationManager.SqlTemplates.GetQuery("Hooks", "OnPlaceOrder", SqlCommandType.Query);
                        if (!StringHelper.IsNullOrEmptyAfterTrim(hook.Statement)) {
                            int affectedRecords = DbContext.Connection.ExecuteNonQuery(hook.Statement, new { incomingOrder.Id });
                            log.DebugFormat("Hook OnPlaceOrder executed. Affected records: {0}", affectedRecords);
                        }
                    } catch (Exception hookError) {
                        log.Error("Could not process hook 'OnPlaceOrder'.", hookError);
                    }

                    // Archiving stores the order's protocol separately, and the last order time is
                    // updated in every run that reached the try block.
                    if (ConfigurationManager.Settings.BookingOptions.ShouldArchiveOrders) {
                        OrderRepository.SaveProtocol(DbContext, incomingOrder);
                    }
                    State.LastOrder = DateTime.Now;
                }
            }
        }
    }
}

/*
 * Handles a user's request to cancel a course registration, and supports the booking flow with a
 * duplicate-order guard and per-attendee confirmation mails. The cancellation endpoint first
 * checks that the user account may access the registration. It then loads the virtual order, fills
 * in the account and course details, and builds one mail context shared by the user mail and the
 * organizer mail. CheckIfAlreadyProcessed uses the static s_pendingOrders dictionary, which all
 * BookingService instances share, so a caller passing add=true holds the order id entry until it
 * is removed. ProcessBookingConfirmationForSubAttendees copies an existing confirmation context
 * for each co-registered person and queues a filtered confirmation mail for each of them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using cyvivan.Connect.ServiceModel;
using cyvivan.Connect.ServiceModel.Extensions;

namespace cyvivan.Connect.ServiceInterface
{
    public partial class BookingService : ServiceBase
    {
        /// <summary>
        /// Validates the ids, checks access, and sends the cancellation mails at most once per
        /// registration within 24 hours; whenever no exception is thrown it returns an empty
        /// response.
        /// </summary>
        public RegistrationCancellationResponse Any(RegistrationCancellation request)
        {
            // A zero or negative registration id, or an empty account id, throws before any
            // database access.
            if (request.InternalRegistrationId <= 0 || request.UserAccountId.IsEmpty())
                throw new ArgumentException();

            if (!this.OrderRepository.CanAccessRegistration(this.DbContext, request.UserAccountId, request.InternalRegistrationId))
                throw new Exception("User hat keine Anmeldung unter der InternalId");

            // When no virtual order exists for the id, nothing is sent and the empty response is
            // still returned.
            var virtualInternalOrder = this.OrderRepository.GetVirtualOrder(this.DbContext, request.InternalRegistrationId);
            if (virtualInternalOrder != null)
            {
                // The account and the course details are attached to the order here so that the
                // mail context built from this order below can include them.
                virtualInternalOrder.UserAccount = this.UserAccountRepository.GetUserAccountById(this.DbContext, request.UserAccountId);
                virtualInternalOrder.UserAccountId = virtualInternalOrder.UserAccount.Id;

                foreach (var orderDetail in virtualInternalOrder.OrderDetails)
                {
                    orderDetail.Course = this.CourseRepo.GetCourseDetails(this.DbContext, orderDetail.CourseId.LocalId, false);
                }

                var mailCtx = virtualInternalOrder.CreateRegistrationCancellationMailContext(request);

                // Looks for an earlier user cancellation mail for this registration that either
                // failed or succeeded less than a day ago. For example, a mail processed at 10:00
                // yesterday still matches at 09:00 today but no longer at 10:01. A successful mail
                // with no ProcessedAt never matches, and a null mail list gives null.
                var existingMail = LocalMessageClient.GetMails(request.InternalRegistrationId)?
                   .Where(m => m.TemplateName == "registration_cancellation_user.tmpl" &&
                          ((m.Success && m.ProcessedAt?.AddDays(1) > DateTime.Now) || !m.Success))
                   .FirstOrDefault();

                if (existingMail == null)
                {
                    // The user mail goes through the async mail service, while the organizer mail
                    // with the same context is handed to NotificationManager under a log key and
                    // marked Internal.
                    var sendUserMail = new SendEmail
                    {
                        Culture = request.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                        TemplateName = "registration_cancellation_user.tmpl",
                        DataContext = mailCtx,
                        DataContextType = typeof(RegistrationCancellationMailContext),
                        DataContextId = request.InternalRegistrationId,
                        Internal = false,
                    };
                    this.AsyncEmailService.SendAsync(sendUserMail);

                    var sendOrgaMail = new SendEmail
                    {
                        Culture = request.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                        TemplateName = "registration_cancellation_organizer.tmpl",
                        DataContext = mailCtx,
                        DataContextType = typeof(RegistrationCancellationMailContext),
                        DataContextId = request.InternalRegistrationId,
                        Internal = true,
                    };
                    NotificationManager.Notify("success.booking.registration_cancellation.log", sendOrgaMail);
                }
                else
                {
                    // A match blocks a new request: a recent successful mail and a still-failed
                    // mail each raise their own error code for the caller.
                    if (existingMail.Success)
                    {
                        log.Info($"User already recived cancellation mail for Course: {mailCtx.Course.Id}, Attendee: {mailCtx.Person.Id}  within the 24 hours. - Skipped");
                        throw new cyvivanConnectException("MailAlreadySent", $"Es wurde bereits eine E-Mail innerhalb der 24 Stunden versendet");
                    }
                    else if (!existingMail.Success)
                    {
                        log.Warn(
                            $"Cancellation mail for Course: {mailCtx.Course.Id}, Attendee: {mailCtx.Person.Id} was already requested but not send. Check Mail with DataContextId {request.InternalRegistrationId}");
                        throw new cyvivanConnectException("MailSendWithoutSuccess",
                            "Die letzte E-Mail wurde noch nicht versendet. Bitte warten Sie einen Moment oder kontaktieren Sie uns direkt.");
                    }
                }
            }

            return new RegistrationCancellationResponse();
        }

        /// <summary>
        /// Gives an order without an OrderId a fresh GUID. Otherwise, with add=true it claims the
        /// id in s_pendingOrders and fails if another request already holds it, and with add=false
        /// it fails if the id is held. In every case an order already stored under the id throws
        /// PreviouslyProcessed, and any exception from the lookup releases a claim made here before
        /// it is rethrown.
        /// </summary>
        private void CheckIfAlreadyProcessed(Order order, bool add = true)
        {
            if (order.OrderId.IsNullOrEmpty())
            {
                var orderId = Guid.NewGuid().ToString();
                order.OrderId = orderId;
            }
            else
            {
                if (add ? !s_pendingOrders.TryAdd(order.OrderId, 1) : s_pendingOrders.ContainsKey(order.OrderId))
                    throw new cyvivanConnectException("DuplicateOrder", "Order is already being processed.");
            }

            try
            {
                var previousOrder =
                    this.OrderRepository.GetOrder(this.DbContext, o => o.OrderId == order.OrderId);

                if (previousOrder != null)
                    throw new cyvivanConnectException("PreviouslyProcessed",
                        Localization.Booking.OrderAlreadyProcessed.Fmt(order.Tan, order.OrderId));
            }
            catch
            {
                if (add)
                    s_pendingOrders.TryRemove(order.OrderId, out _);
                throw;
            }

            // For a newly generated id this is the first claim; for an id already claimed above,
            // the call leaves the entry unchanged.
            if (add)
                s_pendingOrders.TryAdd(order.OrderId, 1);
        }

        private void ProcessBookingConfirmationForSubAttendees(
            InternalOrder internalOrder,
            BookingConfirmationMailContext dataContext)
        {
            // The delay is used below as minutes added to the mail's due date.
            var confirmationDelay = GetConfirmationDelay(internalOrder);

            // The booking account's own id is excluded, so only the other attendees receive a mail
            // here.
            var subPersonIdList = internalOrder.GetDistinctAttendantIds()
                .Where(attId => attId != internalOrder.UserAccountId)
                .ToList();

            var subPersons = internalOrder.UserAccount.PersonList
                .Where(p => subPersonIdList.Contains(p.Id));

            foreach (var subPerson in subPersons)
            {
                // A JSON round trip gives each sub-attendee an independent copy, so setting MailTo
                // and Order below does not change the shared context.
                var mailContext = dataContext.ToJson().FromJson<BookingConfirmationMailContext>();
                var mailAddress = subPerson.GetFirstEmail();

                if (string.IsNullOrWhiteSpace(mailAddress))
                {
                    // Only persons without an email reach this switch: depending on the mode they
                    // are skipped or their mail goes to the context's MailTo address, and any
                    // other mode throws.
                    switch (ConfigurationManager.Settings.NotificationOptions.SendBookingConfirmationToSubAttendees)
                    {
                        case BookingConfirmationSubAttendeeMode.SubAttendeesWithEmail:
                            continue;

                        case BookingConfirmationSubAttendeeMode.AllSubAttendees:
                            mailAddress = mailContext.MailTo;
                            break;

                        default:
                            throw new NotSupportedException();
                    }
                }

                mailContext.MailTo = mailAddress;

                // Each mail carries only the part of the order that belongs to this attendee, and
                // its culture and data context id come from that filtered order too.
                var filteredInternalOrder = internalOrder.GetFilteredInternalOrderForAttendee(subPerson.Id);
                mailContext.Order = filteredInternalOrder;

                var mail = new SendEmail
                {
                    Culture = filteredInternalOrder.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                    TemplateName = "booking_confirmation.tmpl",
                    DataContext = mailContext,
                    DataContextType = typeof(BookingConfirmationMailContext),
                    DataContextId = filteredInternalOrder.Id,
                    DueDate = DateTime.Now.AddMinutes(confirmationDelay),
                };
                this.AsyncEmailService.SendAsync(mail);
            }
        }
    }
}

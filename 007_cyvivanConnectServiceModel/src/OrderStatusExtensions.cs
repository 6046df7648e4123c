/*
 * Records protocol entries and errors on order status owners. When a MainModule is set,
 * AddProtocol and AddValidationError(ResponseError) forward to it instead, so entries collect on
 * the main module. Otherwise they append to the owner's own lists, creating each list on first
 * use. Protocol entries take a running SortIndex from the StatusManager's counter, so a status
 * manager must be registered before the first protocol is added. Adding an error also sets the
 * matching status to Invalid or Failed. ToResponseStatus gathers all errors into one
 * ResponseStatus led by the first error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    public static class OrderStatusExtensions
    {
        public static void AddProtocol(this IHasStatus statusOwner, string header, string description, string routingKey, ProtocolRecipient recipient = ProtocolRecipient.Admin)
        {
            // forward events to main module if not null
            if(statusOwner.MainModule != null)
            {
                statusOwner.MainModule.AddProtocol(header, description, routingKey, recipient);
                return;
            }

            // With no status manager there is no counter for SortIndex, so this throws rather than
            // recording an unordered entry.
            if (statusOwner.StatusManager == null)
                throw new InvalidOperationException("Could not add protocoll due to missing status manager object. Register status manager when creating internal order object or use create method!");

            // The counter is raised before use. For example, a counter at 3 gives the new entry
            // SortIndex 4.
            statusOwner.StatusManager.ProtocolCounter++;

            if (statusOwner.Protocols == null)
                statusOwner.Protocols = new List<OrderProtocol>();

            statusOwner.Protocols.Add(
                new OrderProtocol
                {
                    CreatedAt = DateTime.Now,
                    RoutingKey = routingKey,
                    Header = header,
                    Description = description,
                    Recipient = recipient,
                    SortIndex = statusOwner.StatusManager.ProtocolCounter
                }
            );
        }

        /// <summary>
        /// An entry is returned when the requested recipient flags contain the entry's flags, or
        /// the entry's flags contain the requested ones. This works in both directions for flag
        /// combinations. Filtering is deferred until enumeration. A null owner or null list yields
        /// nothing.
        /// </summary>
        public static IEnumerable<OrderProtocol> GetProtocols(this IHasStatus protocolsOwner, ProtocolRecipient recipient = ProtocolRecipient.All)
        {
            if (protocolsOwner == null || protocolsOwner.Protocols == null)
                yield break;
            foreach(var protocol in protocolsOwner.Protocols.Where(x => recipient.HasFlag(x.Recipient) || x.Recipient.HasFlag(recipient)))
                yield return protocol;
        }


        /// <summary>
        /// Forwards to the main module when one is set. Otherwise it appends the error and marks
        /// the owner's validation as Invalid.
        /// </summary>
        public static void AddValidationError(this IHasStatus statusOwner, ResponseError error)
        {
            if(statusOwner.MainModule != null)
            {
                statusOwner.MainModule.AddValidationError(error);
                return;
            }

            if(statusOwner.ValidationErrors == null)
                statusOwner.ValidationErrors = new List<ResponseError>();
            statusOwner.ValidationErrors.Add(error);
            statusOwner.ValidationStatus = ValidationStatus.Invalid;
        }

        public static void AddValidationError(this IHasStatus statusOwner, ValidationErrorCode errorCode, string fieldName, string message, bool recovered = false)
        {
            // The enum member's name is appended, giving "warn.ws.validation.<name>" for recovered
            // errors and "error.ws.validation.<name>" otherwise.
            string errorCodeString = (recovered ? "warn.ws." : "error.ws.") + "validation." + errorCode;
            statusOwner.AddValidationError(new ResponseError { ErrorCode = errorCodeString, FieldName = fieldName, Message = message });
        }

        public static void AddValidationError(this IHasStatus statusOwner, ValidationErrorCode errorCode, GlobalId courseId, string fieldName, string message, bool recovered = false)
        {
            // A non-empty course id prefixes the field path, so "Email" becomes
            // "orderdetails[<courseId>].Email". An empty id leaves the field name bare.
            statusOwner.AddValidationError(errorCode, (courseId.IsEmpty() ? "" : $"orderdetails[{courseId}].") + fieldName, message, recovered);
        }

        public static void AddValidationError(this IHasStatus statusOwner, ValidationErrorCode errorCode, GlobalId courseId, GlobalId personId, string fieldName, string message, bool recovered = false)
        {
            // Both ids must be non-empty for the prefix. If either is empty, the field name stays
            // bare, without even the course part.
            statusOwner.AddValidationError(errorCode, (courseId.IsEmpty() || personId.IsEmpty() ? "" : $"orderdetails[{courseId}].attendants[{personId}].") + fieldName, message, recovered);
        }

        /// <summary>
        /// Unlike validation errors, booking errors are never forwarded to a main module. Each one
        /// sets BookingStatus to Failed.
        /// </summary>
        public static void AddBookingError(this IHasOrderStatus statusOwner, ResponseError error)
        {
            if(statusOwner.BookingErrors == null)
                statusOwner.BookingErrors = new List<ResponseError>();
            statusOwner.BookingErrors.Add(error);
            statusOwner.BookingStatus = BookingStatus.Failed;
        }

        public static void AddBookingError(this IHasOrderStatus statusOwner, string errorCode, string fieldName, string message)
        {
            statusOwner.AddBookingError(new ResponseError { ErrorCode = errorCode, FieldName = fieldName, Message = message });
        }

        /// <summary>
        /// Like booking errors, this stays on this owner and sets PaymentStatus to Failed.
        /// </summary>
        public static void AddPaymentError(this IHasPaymentStatus statusOwner, ResponseError error)
        {
            if(statusOwner.PaymentErrors == null)
                statusOwner.PaymentErrors = new List<ResponseError>();
            statusOwner.PaymentErrors.Add(error);
            statusOwner.PaymentStatus = PaymentStatus.Failed;
        }

        public static void AddPaymentError(this IHasPaymentStatus statusOwner, string errorCode, string fieldName, string message)
        {
            statusOwner.AddPaymentError(new ResponseError { ErrorCode = errorCode, FieldName = fieldName, Message = message });
        }


        /// <summary>
        /// Returns null rather than an empty status when there are no errors. Otherwise ErrorCode
        /// and Message come from the first error in AllErrors order.
        /// </summary>
        public static ResponseStatus ToResponseStatus(this IHasErrors status)
        {
            var respStatus = new ResponseStatus { Errors = status.AllErrors.ToList() };
            if(respStatus.Errors.NotNullOrEmpty())
            {
                respStatus.ErrorCode = respStatus.Errors[0].ErrorCode;
                respStatus.Message = respStatus.Errors[0].Message;
                return respStatus;
            }
            return null;
        }
    }
}

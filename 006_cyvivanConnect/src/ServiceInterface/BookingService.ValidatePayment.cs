/*
 * Checks the payment data of an incoming booking order and may change it in place, recording
 * problems on the order through protocol entries, validation errors and payment errors rather than
 * throwing. ValidatePaymentDetails runs in a fixed order: it checks the bill-to recipient, then
 * fills in or rejects missing payment details, then runs method-specific checks, then compares the
 * payment method against the stored order. For epayments whose transaction has a known state other
 * than Rejected, it hands off to ValidateEpayment. ValidateEpayment resets the order's payment
 * status and payment errors, then checks the transaction fields against the order's fees.
 */
using System;
using System.Linq;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface.Localization;
using cyvivan.Connect.ServiceModel;
using cyvivan.Connect.ServiceModel.Extensions;

namespace cyvivan.Connect.ServiceInterface
{
    public partial class BookingService : ServiceBase
    {
        #region Private Methods

        /// <summary>
        /// Validates the payment details.
        /// </summary>
        /// <param name="incomingOrder">The incoming order.</param>
        /// <param name="existingOrder">The order found in database, if applicable.</param>
        /// <param name="isCheckout">if set to <c>true</c> [is checkout].</param>
        private static InternalOrder ValidatePaymentDetails(InternalOrder incomingOrder, InternalOrder existingOrder, bool isCheckout = false)
        {
            // The recipient check runs only when a bill-to id is set; an empty id passes without a
            // message.
            if (!incomingOrder.BillToAddressId.IsEmpty())
            {
                // Because && binds tighter than ||, this reads as "person not found, or (checkout
                // and the found person has a temporary id)". Short-circuiting means the second
                // GetPerson call runs only after the first returned a person, so the Id access
                // cannot hit null.
                if (incomingOrder.UserAccount.GetPerson(incomingOrder.BillToAddressId) == null ||
                    isCheckout && incomingOrder.UserAccount.GetPerson(incomingOrder.BillToAddressId).Id.IsTmpId())
                {
                    // One-way orders are corrected instead of rejected: a protocol warning is
                    // added and the account's own person becomes the bill-to recipient. Other
                    // orders get a BillingRecipientMissing error and keep the bad id.
                    if (incomingOrder.OneWay)
                    {
                        incomingOrder.AddProtocol(Booking.BillingRecipientMissingFromPersonListHeader, Booking.BillingRecipientMissingFromPersonListBody.Fmt(incomingOrder.BillToAddressId), "warn.validation.changed.billingRecipient", ProtocolRecipient.All);
                        incomingOrder.BillToAddressId = incomingOrder.UserAccountPerson.Id;
                    }
                    else
                    {
                        incomingOrder.AddValidationError(ValidationErrorCode.BillingRecipientMissing, nameof(incomingOrder.BillToAddressId), Booking.BillingRecipientMissingFromPersonListBody.Fmt(incomingOrder.BillToAddressId));
                    }
                }
            }

            // Only orders with fees need payment details; an order without fees and without
            // details skips this block and the switch below.
            if (incomingOrder.HasFees && incomingOrder.PaymentDetails == null)
            {
                // For one-way orders and reservation confirmations, cash is filled in as the
                // default and a protocol warning is added. Other orders get a
                // PaymentDetailsMissing error.
                if (incomingOrder.OneWay || incomingOrder.IsReservationConfirmation())
                {
                    incomingOrder.PaymentDetails = new PaymentDetails
                    {
                        PaymentMethod = PaymentMethod.cash,
                    };
                    incomingOrder.AddProtocol(Booking.OneWayFixedPaymentDetailsMissingHeader, Booking.OneWayFixedPaymentDetailsMissingBody, "warn.validation.changed.paymentmethod", ProtocolRecipient.All);
                }
                else
                {
                    incomingOrder.AddValidationError(ValidationErrorCode.PaymentDetailsMissing, nameof(incomingOrder.PaymentDetails), Booking.PaymentDetailsMissing);
                }
            }

            // Registration cancellations and reservation confirmations skip all method checks and
            // the comparison with the stored order. A reservation confirmation that just had cash
            // filled in above therefore ends here.
            if (incomingOrder.PaymentDetails != null && !incomingOrder.IsRegistrationCancellation() && !incomingOrder.IsReservationConfirmation())
            {
                var paymentDetails = incomingOrder.PaymentDetails;
                switch (paymentDetails.PaymentMethod)
                {
                    // A method of none is an error only when the order has fees.
                    case PaymentMethod.none:
                        if (incomingOrder.HasFees)
                        {
                            incomingOrder.AddValidationError(ValidationErrorCode.PaymentMethodMissing,
                                $"{nameof(incomingOrder.PaymentDetails)}.{nameof(paymentDetails.PaymentMethod)}",
                                Booking.PaymentMethodMissing);
                        }
                        break;
                    // The debit checks are ordered so that each break guards the next dereference.
                    // A missing bank account id or an unresolved BankAccount ends the case early.
                    // After that, the holder checks and the IBAN check run independently, so one
                    // order can collect both an account-holder error and an IBAN error.
                    case PaymentMethod.debit:
                        if (paymentDetails.BankAccountId.IsNullOrEmpty())
                        {
                            incomingOrder.AddValidationError(ValidationErrorCode.BankAccountIdMissing,
                                $"{nameof(incomingOrder.PaymentDetails)}.{nameof(paymentDetails.BankAccountId)}",
                                Booking.BankAccountIdMissing);
                            break;
                        }
                        if (incomingOrder.BankAccount == null)
                        {
                            incomingOrder.AddValidationError(ValidationErrorCode.BankAccountIdNotInList,
                                $"{nameof(incomingOrder.PaymentDetails)}.{nameof(paymentDetails.BankAccountId)}",
                                Booking.BankNotInList.Fmt(paymentDetails.BankAccountId));
                            break;
                        }
                        // An empty holder id and a holder id that matches no person are separate
                        // errors; the else-if keeps them from both firing.
                        if (incomingOrder.BankAccount.AccountHolderId.IsEmpty())
                        {
                            incomingOrder.AddValidationError(ValidationErrorCode.AccountHolderIdMissing,
                                $"{nameof(incomingOrder.PaymentDetails)}.{nameof(incomingOrder.BankAccount.AccountHolderId)}",
                                Booking.AccountHolderIdMissing);
                        }
                        else if (incomingOrder.BankAccountHolderPerson == null)
                        {
                            incomingOrder.AddValidationError(ValidationErrorCode.AccountHolderMissing,
                                $"{nameof(incomingOrder.PaymentDetails)}.AccountHolder",
                                Booking.AccountHolderNotInPersonListBody.Fmt(incomingOrder.BankAccount.AccountHolderId));
                        }
                        // IsIban() returning anything but false passes, so only an explicit false
                        // result is reported.
                        if (incomingOrder.BankAccount.Iban.IsIban() == false)
                        {
                            incomingOrder.AddValidationError(ValidationErrorCode.IbanMissing,
                                $"{nameof(incomingOrder.PaymentDetails)}.MissingPaymentDetails.{nameof(incomingOrder.BankAccount.Iban)}",
                                Booking.IbanMissing.Fmt(incomingOrder.BankAccount.Iban));
                        }
                        break;
                    // A missing transaction passes silently. A Rejected transaction adds a payment
                    // error that includes the order's Tan.
                    case PaymentMethod.epayment:
                        if (paymentDetails.EpaymentTransaction != null)
                        {
                            if (paymentDetails.EpaymentTransaction.State == EpaymentTransactionState.Rejected)
                            {
                                incomingOrder.AddPaymentError("EpaymentRejected", $"{nameof(incomingOrder.PaymentDetails)}.EpaymentTransaction",
                                    Epayment.EpaymentRejectedBody.Fmt(incomingOrder.Tan));
                            }
                            else if (paymentDetails.EpaymentTransaction.State != EpaymentTransactionState.Unknown)
                            {
                                // Transactions in the Unknown state bypass this deeper check.
                                // ValidateEpayment is reached only for states other than Unknown
                                // and Rejected.
                                ValidateEpayment(paymentDetails.EpaymentTransaction, incomingOrder);
                            }
                        }
                        break;
                    // Bank transfer and cash need no further data.
                    case PaymentMethod.banktransfer:
                    case PaymentMethod.cash:
                        break;
                    // Any other enum value is reported as unsupported, with the value included in
                    // the message.
                    default:
                        incomingOrder.AddValidationError(ValidationErrorCode.PaymentMethodNotSupported,
                            $"{nameof(incomingOrder.PaymentDetails)}.{nameof(paymentDetails.PaymentMethod)}",
                            Booking.PaymentMethodNotSupported.Fmt(paymentDetails.PaymentMethod));
                        break;
                }

                // This runs only when a stored order exists and already has a real method, meaning
                // not none. Example: stored debit and incoming cash gives PaymentMethodChanged.
                // Stored debit with account "A" and incoming debit with "B" gives
                // BankAccountChanged. Stored debit without an account id accepts any incoming
                // account.
                if (existingOrder != null && existingOrder.PaymentDetails != null && existingOrder.PaymentDetails.PaymentMethod != PaymentMethod.none)
                {
                    if (existingOrder.PaymentDetails.PaymentMethod != paymentDetails.PaymentMethod)
                    {
                        incomingOrder.AddValidationError(ValidationErrorCode.PaymentMethodChanged,
                            $"{nameof(incomingOrder.PaymentDetails)}.{nameof(incomingOrder.PaymentDetails.PaymentMethod)}",
                            Booking.PaymentMethodChanged);
                    }
                    else if (existingOrder.PaymentDetails.PaymentMethod == PaymentMethod.debit &&
                             !existingOrder.PaymentDetails.BankAccountId.IsNullOrEmpty() &&
                             existingOrder.PaymentDetails.BankAccountId != paymentDetails.BankAccountId)
                    {
                        incomingOrder.AddValidationError(ValidationErrorCode.BankAccountChanged,
                            $"{nameof(incomingOrder.PaymentDetails)}.{nameof(incomingOrder.PaymentDetails.BankAccountId)}",
                            Booking.BankAccountChanged.Fmt(existingOrder.BankAccount, incomingOrder.BankAccount));
                    }
                }
            }
            // The same instance that was passed in is returned, carrying every correction and
            // error added above.
            return incomingOrder;
        }

        /// <summary>
        /// Returns true when the order ends with no payment errors. The reset below starts the
        /// order from Completed with an empty error list, so the result reflects only this
        /// transaction's checks.
        /// </summary>
        private static bool ValidateEpayment(EpaymentTransactionInfo epaymentTransactionInfo, InternalOrder order)
        {
            // The status is set before any check runs; the checks below only add payment errors.
            order.PaymentStatus = PaymentStatus.Completed;
            order.PaymentErrors = null;

            if (order.PaymentDetails == null)
            {
                order.AddPaymentError("PaymentDetailsMissing", "order.PaymentDetails", Booking.PaymentDetailsMissing);
            }

            if (order.PaymentDetails.PaymentMethod != PaymentMethod.epayment)
            {
                order.AddPaymentError("InvalidPaymentMethod", "TransactionId", Epayment.InvalidPaymentMethod.Fmt(order.PaymentDetails.PaymentMethod));
            }
            if (epaymentTransactionInfo.TransactionId.IsNullOrEmpty())
            {
                order.AddPaymentError("EpaymentTransactionIdMissing", "TransactionId", Epayment.TransactionIdMissing);
            }
            if (epaymentTransactionInfo.PaymentMethod.IsNullOrEmpty())
            {
                order.AddPaymentError("EpaymentPaymentMethodMissing", "PaymentMethod", Epayment.PaymentMethodMissing);
            }
            if (epaymentTransactionInfo.ProviderName.IsNullOrEmpty())
            {
                order.AddPaymentError("ProviderNameMissing", "ProviderName", Epayment.PaymentMethodMissing);
            }
            // A missing transaction date is filled in with the local time on the passed
            // transaction object, so the caller's instance is changed.
            if (!epaymentTransactionInfo.Date.HasValue)
            {
                epaymentTransactionInfo.Date = DateTime.Now;
            }
            if (epaymentTransactionInfo.State == EpaymentTransactionState.Unknown)
            {
                order.AddPaymentError("StateMissing", "State", Epayment.PaymentMethodMissing);
            }
            // The amount may equal or be below the order's total fee. Example: with a total fee of
            // 60, an amount of 50 or 60 passes and 70 adds InvalidAmount.
            if (!epaymentTransactionInfo.Amount.HasValue)
            {
                order.AddPaymentError("AmountMissing", "Amount", Epayment.AmountMissing);
            }
            else
            {
                if (epaymentTransactionInfo.Amount > order.TotalFees.TotalFee)
                {
                    order.AddPaymentError("InvalidAmount", "Amount", Epayment.InvalidAmount.Fmt(epaymentTransactionInfo.Amount.Value, order.TotalFees.TotalFee));
                }
            }
            // A fee must be present, but its size is not checked.
            if (!epaymentTransactionInfo.Fee.HasValue)
            {
                order.AddPaymentError("FeeMissing", "Fee", Epayment.FeeMissing);
            }

            // AddPaymentError is the only place errors are added here. So after the null reset
            // above, an empty or null list means every check passed.
            return order.PaymentErrors.IsNullOrEmpty();
        }

        #endregion
    }
}

/*
 * Converts between PaymentMethod values and the payment code strings stored by the database, using
 * BookingOptions from configuration. The IPrivoriaRepository overloads only reach
 * repo.ConfigurationManager.Settings.BookingOptions and delegate to the BookingOptions overloads.
 * The remaining helpers supply receipt text and an account number for epayment orders.
 */
using System;

using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.Privoria.Entities;
using System.Linq.Expressions;
using cyvivan.Connect.ServiceInterface.Configuration;

namespace cyvivan.Connect.Privoria
{
	public static class IPrivoriaRepositoryExtensions
	{
		public static String GetZahlart(this IPrivoriaRepository repo, InternalOrder internalOrder)
		{
			return repo.ConfigurationManager.Settings.BookingOptions.GetZahlart(internalOrder.PaymentDetails, internalOrder.BankAccount);
		}


		/// <summary>
		/// Maps a payment to the database payment code. Debit falls back to "L", bank
		/// transfer to "Ü" and e-payment to "PP" when no code is configured; other methods and a
		/// null payment get the configured fallback.
		/// </summary>
		public static String GetZahlart(this BookingOptions bookingOptions, PaymentDetails pd, BankAccount bank)
		{
			if (pd != null)
			{
				// Debit with an empty bank account skips the other branches and returns
				// FallbackPaymentMethod.
				if (pd.PaymentMethod == PaymentMethod.debit && !bank.IsEmpty())
				{
					if (bookingOptions.DebitPaymentMethod.IsNullOrEmpty()) { return "L"; }
					return bookingOptions.DebitPaymentMethod;
				}
				else if (pd.PaymentMethod == PaymentMethod.banktransfer)
				{
					if (bookingOptions.BankTransferPaymentMethod.IsNullOrEmpty()) return "Ü";
					return bookingOptions.BankTransferPaymentMethod;
				}
				else if (pd.PaymentMethod == PaymentMethod.epayment)
				{
					if (bookingOptions.EpaymentPaymentMethod.IsNullOrEmpty())
						return "PP";
					return bookingOptions.EpaymentPaymentMethod;
				}
				else
				{
					return bookingOptions.FallbackPaymentMethod;
				}


			}
			return bookingOptions.FallbackPaymentMethod;
		}

		public static PaymentMethod ToPaymentMethod(this IPrivoriaRepository repo, String zahlart)
		{
			return repo.ConfigurationManager.Settings.BookingOptions.ToPaymentMethod(zahlart);
		}

		/// <summary>
		/// Reverse mapping, tested in order: debit codes first, then bank transfer, cash ("B") and
		/// epayment. A configured code equal to a later literal therefore wins for the earlier
		/// method. Null or empty input gives banktransfer; "PP" gives epayment; an unlisted code
		/// such as "X" gives none.
		/// </summary>
		public static PaymentMethod ToPaymentMethod(this BookingOptions bookingOptions, String zahlart)
		{
			if (zahlart.IsNullOrEmpty())
			{
				return PaymentMethod.banktransfer;
			}
			else if (StringHelper.In(zahlart, "L", bookingOptions.DebitPaymentMethod))
			{
				return PaymentMethod.debit;
			}
			else if (StringHelper.In(zahlart, "Ü", bookingOptions.BankTransferPaymentMethod))
			{
				return PaymentMethod.banktransfer;
			}
			else if (StringHelper.In(zahlart, "B"))
			{
				return PaymentMethod.cash;
			}
			else if (StringHelper.In(zahlart, "P", "PP", bookingOptions.EpaymentPaymentMethod))
			{
				return PaymentMethod.epayment;
			}
			return PaymentMethod.none;

		}


		/// <summary>
		/// Returns the configured receipt text only for epayment orders with a non-empty setting,
		/// otherwise String.Empty, never null.
		/// </summary>
		public static String GetDefaultBelegnr(this IPrivoriaRepository repo, InternalOrder internalOrder)
		{
			if (internalOrder.PaymentDetails != null && internalOrder.PaymentDetails.PaymentMethod == PaymentMethod.epayment && !repo.ConfigurationManager.Settings.BookingOptions.EpaymentReceiptText.IsNullOrEmpty())
			{
				return repo.ConfigurationManager.Settings.BookingOptions.EpaymentReceiptText;
			}
			return String.Empty;
		}

		/// <summary>
		/// Follows the same rule as GetDefaultBelegnr, applied to the configured epayment account
		/// number.
		/// </summary>
		public static string GetDefaultEpayKontoNr(this IPrivoriaRepository repo, InternalOrder internalOrder)
		{
			if (internalOrder.PaymentDetails != null && internalOrder.PaymentDetails.PaymentMethod == PaymentMethod.epayment && !repo.ConfigurationManager.Settings.BookingOptions.EpaymentAccountNumber.IsNullOrEmpty())
			{
				return repo.ConfigurationManager.Settings.BookingOptions.EpaymentAccountNumber;
			}
			return String.Empty;
		}

	}
}

using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
	/// <summary>
	/// Helpers for parsing RegistrationMode values and checking whether one mode is compatible with
	/// another.
	/// </summary>
	public static class RegistrationModeExtensions
	{
		/// <summary>
		/// Parses a numeric string into a RegistrationMode.
		/// </summary>
		public static RegistrationMode ToRegistrationMode(this string s)
		{
			// A null or empty string maps to RegistrationMode.None instead of going through the
			// numeric parse.
			if (string.IsNullOrEmpty(s)) return RegistrationMode.None;

			// The parsed integer is cast directly, so a number that matches no defined member
			// still yields a RegistrationMode value without any error.
			return (RegistrationMode) UserAccountExtensions.ToInt(s);
		}

		/// <summary>
		/// Returns true when a setting of mode a permits a request of mode b. The relation is not
		/// symmetric. For example, MultipleNamed allows Single, but Single does not allow
		/// MultipleNamed.
		/// </summary>
		public static bool Allows(this RegistrationMode a, RegistrationMode b)
		{
			// Both multiple modes also accept single registrations, because a single registration
			// is a multiple one with one seat.
			if (a == RegistrationMode.MultipleAnonymous && b == RegistrationMode.Single) return true;
			if (a == RegistrationMode.MultipleNamed && b == RegistrationMode.Single) return true;

			// In every other case the modes must match exactly, so MultipleAnonymous and
			// MultipleNamed do not allow each other.
			return a == b;
		}
	}

	/// <summary>
	/// BookingOptions
	/// </summary>
	[DataContract]
	public class BookingOptions
	{

		/// <summary>
		/// NewPersonInternalNote
		/// </summary>
		[DataMember]
		public virtual string NewPersonInternalNote { get; set; }


		/// <summary>
		/// OverwriteMainBillingRecipient
		/// </summary>
		[DataMember]
		public virtual bool OverwriteMainBillingRecipient { get; set; }


		/// <summary>
		/// Manual check to prevent that barred persons book course components. Beware: The web login process is already covered well, this flag has only an effect to programmatically created registrations.
		/// </summary>
		[DataMember]
		public virtual bool CheckBarredCustomers { get; set; }

		/// <summary>
		/// Whether to evaluate barred customers status by nationwide Kreditreform SENTRY database (field TeilKz).
		/// </summary>
		[DataMember]
		public virtual bool BarredByTeilKz { get; set; }

		/// <summary>
		/// IgnoreMainPersonBarredStatus
		/// </summary>
		[DataMember]
		public virtual bool IgnoreMainPersonBarredStatus { get; set; }


		/// <summary>
		/// BarredCustomersHandlingStrategy
		/// </summary>
		[DataMember]
		public virtual BarredCustomersHandlingStrategyEnum BarredCustomersHandlingStrategy { get; set; }

		/// <summary>
		/// DisableWaitingList
		/// </summary>
		[DataMember]
		public virtual bool DisableWaitingList { get; set; }

		/// <summary>
		/// Disable waiting list for started courses. This option has no effect to manually created waiting list entries.
		/// </summary>
		[DataMember]
		public virtual bool DisableWaitingListForStartedCourses { get; set; }

		/// <summary>
		/// When true, waiting list entries do not count against Course.MaxParitipant anymore. This means, that when the course still has free places, new online orders are not automatically added to the waiting list.
		/// </summary>
		[DataMember]
		public virtual bool WaitingListDoesNotBlockFreeSeats { get; set; }

		/// <summary>
		/// LockStartedCourses
		/// </summary>
		[DataMember]
		public virtual bool LockStartedCourses { get; set; }

		/// <summary>
		/// Whether orders are marked with error when an eligible waiting list slot becomes available outside the fallback period (default 1 week). This happens eg. when a recently started course has cancellations. The fallback length is defined in the booking option module <c>WaitingListOverBookingPeriodDays</c>.
		/// </summary>
		[DataMember]
		public virtual bool WaitingListOverBookingPeriodExpiredError { get; set; }

		/// <summary>
		/// FallbackPaymentMethod
		/// </summary>
		[DataMember]
		public virtual string FallbackPaymentMethod { get; set; }


		/// <summary>
		/// DebitPaymentMethod
		/// </summary>
		[DataMember]
		public virtual string DebitPaymentMethod { get; set; }


		/// <summary>
		/// BankTransferPaymentMethod
		/// </summary>
		[DataMember]
		public virtual string BankTransferPaymentMethod { get; set; }


		/// <summary>
		/// EpaymentPaymentMethod
		/// </summary>
		[DataMember]
		public virtual string EpaymentPaymentMethod { get; set; }


		/// <summary>
		/// EpaymentReceiptText
		/// </summary>
		[DataMember]
		public virtual string EpaymentReceiptText { get; set; }


		/// <summary>
		/// EpaymentAccountNumber
		/// </summary>
		[DataMember]
		public virtual string EpaymentAccountNumber { get; set; }


		/// <summary>
		/// Determines which account number is used for an ePayment transaction
		/// </summary>
		[DataMember]
		public virtual EpaymentAccountNumberHandlingStrategyEnum EpaymentAccountNumberHandlingStrategy { get; set; }


		/// <summary>
		/// BookingSource
		/// </summary>
		[DataMember]
		public virtual string BookingSource { get; set; }


		/// <summary>
		/// BookingNote
		/// </summary>
		[DataMember]
		public virtual string BookingNote { get; set; }


		/// <summary>
		/// ExternalNotePrefix
		/// </summary>
		[DataMember]
		public virtual string ExternalNotePrefix { get; set; }


		/// <summary>
		/// Disables all person discounts
		/// </summary>
		[DataMember]
		public virtual bool DisableDicounts { get; set; }


		/// <summary>
		/// Defines a discount starting date for persons who have not set a discountMonths in CustomFields "DiscountMonths" explicitly
		/// </summary>
		[DataMember]
		public virtual int FallbackDiscountMonths { get; set; }


		/// <summary>
		/// EnableCourseSpecificDiscounts
		/// </summary>
		[DataMember]
		public virtual bool EnableCourseSpecificDiscounts { get; set; }


		/// <summary>
		/// ShouldArchiveOrders
		/// </summary>
		[DataMember]
		public virtual bool ShouldArchiveOrders { get; set; }


		/// <summary>
		/// OrderArchiveDirectory
		/// </summary>
		[DataMember]
		public virtual string OrderArchiveDirectory { get; set; }


		/// <summary>
		/// OrderArchivePathStrategy
		/// </summary>
		[DataMember]
		public virtual PathStrategy OrderArchivePathStrategy { get; set; }


		/// <summary>
		/// BankHandlingMode
		/// </summary>
		[DataMember]
		public virtual BankHandlingMode BankHandlingMode { get; set; }


		/// <summary>
		/// Saves bank account entries to person customfield. Informations will be extracted from df_person. Default behaviour is no saving.
		/// </summary>
		[DataMember]
		public virtual bool SaveBankAccountToRegistration { get; set; }



		/// <summary>
		/// Mapping for some pre defined textfields in DF_BELEGUNG which are unused by the default CYVIVANWeb.
		/// PrivoriaFreeField1Usage
		/// </summary>
		[DataMember]
		public virtual PrivoriaBelegungExtraFieldUsageMode PrivoriaFreeField1Usage { get; set; }


		/// <summary>
		/// Mapping for some pre defined textfields in DF_BELEGUNG which are unused by the default CYVIVANWeb.
		/// PrivoriaFreeField2Usage
		/// </summary>
		[DataMember]
		public virtual PrivoriaBelegungExtraFieldUsageMode PrivoriaFreeField2Usage { get; set; }


		/// <summary>
		/// Mapping for some pre defined textfields in DF_BELEGUNG which are unused by the default CYVIVANWeb.
		/// PrivoriaFreeField3Usage
		/// </summary>
		[DataMember]
		public virtual PrivoriaBelegungExtraFieldUsageMode PrivoriaFreeField3Usage { get; set; }


		/// <summary>
		/// Mapping for some pre defined textfields in DF_BELEGUNG which are unused by the default CYVIVANWeb.
		/// PrivoriaFreeField4Usage
		/// </summary>
		[DataMember]
		public virtual PrivoriaBelegungExtraFieldUsageMode PrivoriaFreeField4Usage { get; set; }


		/// <summary>
		/// ID of 'Gebührenstaffel' to apply when selecting alternative payment method 'BankTransfer'
		/// ExtraFeeForBankTransferId
		/// </summary>
		[DataMember]
		public virtual int ExtraFeeForBankTransferId { get; set; }


		/// <summary>
		/// Automatically tries to reserve waiting list entries x days after registration. Alternative payment methods for seats marked can optionally be automatically generated.
		/// RevisitReservationAction
		/// </summary>
		[DataMember]
		public virtual AutoReservationMode RevisitReservationAction { get; set; }


		/// <summary>
		/// How many days after registration to cancellation attempt
		/// RevisitReservationAfterDays
		/// </summary>
		[DataMember]
		public virtual int RevisitReservationAfterDays { get; set; }


		/// <summary>
		/// EpaymentRequiresReservation
		/// </summary>
		[DataMember]
		public virtual bool EpaymentRequiresReservation { get; set; }


		/// <summary>
		/// CreateInvoicesOnAcceptPayment
		/// </summary>
		[DataMember]
		public virtual bool CreateInvoicesOnAcceptPayment { get; set; }


		/// <summary>
		/// IgnoreReservationExpiry
		/// </summary>
		[DataMember]
		public virtual bool IgnoreReservationExpiry { get; set; }

		/// <summary>
		/// The default behaviour is that a pre booking (=reservation) must be completed with full number of tickets ordered. Use this flag to change to more relaxed behaviour, that every reservation can be completed independent of the quantity of registrations left.
		/// </summary>
		[DataMember]
		public virtual bool AllowPartialReservationConfirmation { get; set; }


		/// <summary>
		/// The primary difference between these modes is how you handle orders, whobe processing is suspended due to missing approval step 'AcceptPayment' (in complement to processed orders needing no such approval). The difference must especially be kept in mind when handling the order query step, where connectors are strongly advised to specify the processed flag (see OrderQueryExtensions.AcceptedOrders).
		/// Automatic:
		///   Orders are cleared for further processing, as soon as the 'AcceptPayment' step happens, even when OrderStatusEnum.OrdersPending 
		///   Must be kept in mind when designing order query steps!
		/// Manual:
		///   Orders in OrderStatusEnum.OrdersPending are only partially processed until all necessary steps are taken. AcceptPayment is only one these steps
		/// OrderProcessingStrategy
		/// </summary>
		[DataMember]
		public virtual OrderProcessingStrategy OrderProcessingStrategy { get; set; }


		/// <summary>
		/// OrderXmlDirectory
		/// </summary>
		[DataMember]
		public virtual string OrderXmlDirectory  { get; set; }


		/// <summary>
		/// IgnoreRegistrationDeadlines
		/// </summary>
		[DataMember]
		public virtual bool IgnoreRegistrationDeadlines { get; set; }




		/// <summary>
		/// ErrorPriorityCouseCancelled
		/// </summary>
		[DataMember]
		public virtual int? ErrorPriorityCouseCancelled  { get; set; }


		/// <summary>
		/// ErrorPriorityCourseCompleted
		/// </summary>
		[DataMember]
		public virtual int? ErrorPriorityCourseCompleted { get; set; }


		/// <summary>
		/// ErrorPriorityNoParticipantsAllowed
		/// </summary>
		[DataMember]
		public virtual int? ErrorPriorityNoParticipantsAllowed { get; set; }


		/// <summary>
		/// ErrorPriorityNotBookableOnline
		/// </summary>
		[DataMember]
		public virtual int? ErrorPriorityNotBookableOnline { get; set; }


		/// <summary>
		/// ErrorPriorityRegistrationNotBegun 
		/// </summary>
		[DataMember]
		public virtual int? ErrorPriorityRegistrationNotBegun  { get; set; }


		/// <summary>
		/// ErrorPriorityRegistrationDeadlineExpired
		/// </summary>
		[DataMember]
		public virtual int? ErrorPriorityRegistrationDeadlineExpired  { get; set; }


		/// <summary>
		/// ErrorPriorityDisabledAfter1stDate
		/// </summary>
		[DataMember]
		public virtual int? ErrorPriorityDisabledAfter1stDate  { get; set; }


		/// <summary>
		/// ErrorPrioritySubmodulesNotAvailable
		/// </summary>
		[DataMember]
		public virtual int? ErrorPrioritySubmodulesNotAvailable  { get; set; }




		/// <summary>
		/// By default the system has a special -still experimental at this time- rounding mode (instead of common mathematical rounding) which favors the customer.
		/// UseSystemRoundingMode
		/// </summary>
		[DataMember]
		public virtual bool UseSystemRoundingMode { get; set; }


		/// <summary>
		/// FeesRoudingMode
		/// </summary>
		[DataMember]
		public virtual FeesRoudingMode FeesRoudingMode { get; set; }
		

		/// <summary>
		/// Whether it is allowed to book the child without a parent, read above at option master switch.
		/// ParentChildMode
		/// </summary>
		[DataMember]
		public virtual ParentChildMode ParentChildMode { get; set; }


		/// <summary>
		/// MultipleRegistrationsOwnerMode
		/// </summary>
		[DataMember]
		public virtual MultipleRegistrationsOwnerMode MultipleRegistrationsOwnerMode { get; set; }


		/// <summary>
		/// Prefix for DF_OFFENPOSTEN.RECHNUNG, will be generated using prefix as start value and incrementing numbers
		/// </summary>
		[DataMember]
		public virtual long? PrefixInvoiceNumber{ get; set; }


		/// <summary>
		/// DF_OFFENPOSTEN.RECHNUNG is a String(10) only, so be incredibly carefull by long settings (even when simply using long.MaxValue as start value).
		/// InvoiceNumberProcessor
		/// </summary>
		[DataMember]
		public virtual InvoiceNumberProcessor InvoiceNumberProcessor { get; set; }


		/// <summary>
		/// Use this flag when invoice numbers must not only be stored in ITEM_REGISTRATION, but also in CustomField named InvoiceNumber of DF_PERSON.
		/// StoreInvoiceNumberInPerson
		/// </summary>
		[DataMember]
		public virtual bool StoreInvoiceNumberInPerson  { get; set; }


		/// <summary>
		/// Use this flag when debtor numbers must not only be stored in ITEM_REGISTRATION, but also in CustomField named DebtorNumber of DF_PERSON.
		/// StoreDebtorNumberInPerson
		/// </summary>
		[DataMember]
		public virtual bool StoreDebtorNumberInPerson { get; set; }



		/// <summary>
		/// ePayment email attachment path
		/// </summary>
		[DataMember]
		public virtual string AttachmentDirectory { get; set; }






		#region dynamic settings


		/// <summary>
		/// Needed for credit card, it's an id part of the callback url
		/// EpaymentThirdPartyId
		/// </summary>
		[DataMember]
		public virtual int? EpaymentThirdPartyId  		{ get; set; }


		/// <summary>
		/// GenerateAccessCodeLength
		/// </summary>
		[DataMember]
		public virtual int? GenerateAccessCodeLength   { get; set; }


		/// <summary>
		/// GenerateAccessCodePrefix
		/// </summary>
		[DataMember]
		public virtual string GenerateAccessCodePrefix { get; set; }


		/// <summary>
		/// GenerateAccessCodeFieldname
		/// </summary>
		[DataMember]
		public virtual string GenerateAccessCodeFieldname { get; set; }


		/// <summary>
		/// AccessCodeReservationLimit
		/// </summary>
		[DataMember]
		public virtual int? AccessCodeReservationLimit { get; set; }


		/// <summary>
		/// DiscountFeeTemplateId
		/// </summary>
		[DataMember]
		public virtual int? DiscountFeeTemplateId { get; set; }


		/// <summary>
		/// Swaps cancellation status to 'OrderStatus' for all orders with single booking item where at least one booking item has a fee already (applies to Connector Privoria only atm).
		/// OverrideCancellationStatus
		/// </summary>
		[DataMember]
		public virtual string OverrideCancellationStatus { get; set; }


		/// <summary>
		/// Swaps cancellation status to 'OrderStatus' for all orders with single booking item where the booking item has a fee already (applies to Connector Privoria only atm).
		/// OverrideCancellationStatusWithFees
		/// </summary>
		[DataMember]
		public virtual string OverrideCancellationStatusWithFees { get; set; }
		#endregion
	}
}

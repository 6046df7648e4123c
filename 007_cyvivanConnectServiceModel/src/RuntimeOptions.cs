using System;
using System.Collections.Generic;
using System.Security;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
	/// <summary>
	/// GlobalOptions
	/// </summary>
	public class GlobalOptions
	{
		/// <summary>
		/// Default culture string, e.g. de-DE
		/// </summary>
		[ApiMember(Name = "DefaultCulture", DataType = "string", Description = "Default culture string, e.g. de-DE", IsRequired = false)]
		public virtual string DefaultCulture { get; set; }

		/// <summary>
		/// Do not make use of course caching. 
		/// </summary>
		[ApiMember(Name = "DisableCourseCache", DataType = "bool", Description = "Do not make use of course caching. ", IsRequired = false)]
		public virtual bool DisableCourseCache { get; set; }

		/// <summary>
		/// Do not make use of person caching.
		/// </summary>
		[ApiMember(Name="DisablePersonCache", DataType="bool", Description="Do not make use of person caching. ", IsRequired=false)]
		public virtual bool DisablePersonCache { get; set; }

		/// <summary>
		/// Items in general cache (Courses, persons) expire in x minutes.
		/// </summary>
		[ApiMember(Name="CacheExpiryMin", DataType="int", Description="Items in general cache (Courses, persons) expire in x minutes.", IsRequired=false)]
		public virtual int CacheExpiryMin { get; set; }

		/// <summary>
		/// Session expire in x minutes.
		/// </summary>
		[ApiMember(Name="SessionExpiryMin", DataType="int", Description="Session expire in x minutes.", IsRequired=false)]
		public virtual int SessionExpiryMin { get; set; }

		/// <summary>
		/// Should errors be logged to db (table: ITEM_REQUESTLOGS)
		/// </summary>
		[ApiMember(Name="LogErrorsToDb", DataType="bool", Description="Should errors be logged to db (table: ITEM_REQUESTLOGS)", IsRequired=false)]
		public virtual bool LogErrorsToDb { get; set; }

		/// <summary>
		/// Should errors be exported to mq?
		/// </summary>
		[ApiMember(Name="DisableErrorToMq", DataType="bool", Description="Should errors be exported to mq?", IsRequired=false)]
		public virtual bool DisableErrorsToMq { get; set; }

		/// <summary>
		/// Should write requests be logged to db (table: ITEM_REQUESTLOGS)
		/// </summary>
		[ApiMember(Name="LogWriteRequestsToDb", DataType="bool", Description="Should write requests be logged to db (table: ITEM_REQUESTLOGS)", IsRequired=false)]
		public virtual bool LogWriteRequestsToDb { get; set; }


		/// <summary>
		/// DisableMailService
		/// </summary>
		[ApiMember(Name="DisableMailService", DataType="bool", Description="Disable mail service (=> mails will queue up in database, but will not be sent).", IsRequired=false)]
		public virtual bool DisableMailService { get; set; }


		/// <summary>
		/// DisableAutoUpdates
		/// </summary>
		[ApiMember(Name="DisableAutoUpdates", DataType="bool", Description="Opt out of auto updates.", IsRequired=false)]
		public virtual bool DisableAutoUpdates { get; set; }


		/// <summary>
		/// This property has no ApiMember attribute, so it does not appear in the API metadata,
		/// unlike the other options.
		/// </summary>
		public virtual bool EnableMultiTenancy { get; set; }


		public virtual bool SkipPermissionCheckOnRestart { get; set; }

		/// <summary>
		/// CourseStatisticType.
		/// </summary>
		[ApiMember(Name = "CourseStatisticType", DataType = "CourseStatisticType", Description = "CourseStatisticType.", IsRequired = false)]
		public virtual CourseStatisticType CourseStatisticType { get; set; }
	}

	/// <summary>
	/// GlobalOptionsExtensions
	/// </summary>
	public static class GlobalOptionsExtensions
	{
		/// <summary>
		/// Gives the session lifetime. Values of zero or less, including an unset option, fall back
		/// to one hour. For example, SessionExpiryMin = 30 yields 30 minutes, while 0 or -5 yields
		/// 60 minutes.
		/// </summary>
		public static TimeSpan GetSessionExpiry(this GlobalOptions globOptions)
		{
			if (globOptions.SessionExpiryMin > 0) return TimeSpan.FromMinutes(globOptions.SessionExpiryMin);

			// Fallback of 1 hour, 0 minutes and 0 seconds.
			return new TimeSpan(1, 0, 0);
		}

		/// <summary>
		/// Gives the cache lifetime for courses and persons. Values of zero or less fall back to
		/// ten minutes. For example, CacheExpiryMin = 45 yields 45 minutes.
		/// </summary>
		public static TimeSpan GetCacheExpiryMin(this GlobalOptions globOptions)
		{
			if (globOptions.CacheExpiryMin > 0) return TimeSpan.FromMinutes(globOptions.CacheExpiryMin);

			// Fallback of 0 hours, 10 minutes and 0 seconds.
			return new TimeSpan(0, 10, 0);
		}
	}


	/// <summary>
	/// NotificationOptions
	/// </summary>
	public class NotificationOptions
	{
		/// <summary>
		/// Should a confirmation to be sent?
		/// Booking taken as 'ok'.
		/// </summary>
		public virtual bool ShouldSendConfirmationMail { get; set; }

		/// <summary>
		/// Booking taken as 'reservation request'
		/// </summary>
		public virtual bool SuppressReservationRequestMail { get; set; }

		/// <summary>
		/// Booking taken as 'ok'
		/// </summary>
		public virtual bool SuppressReservationConfirmationMail { get; set; }


		/// <summary>
		/// Booking taken as 'ok'
		/// </summary>
		public virtual bool ShouldSendEpaymentConfirmationMail { get; set; }

		/// <summary>
		/// SendBookingConfirmationAtPayment
		/// </summary>
		public virtual bool SendBookingConfirmationAtPayment { get; set; }


		/// <summary>
		/// Booking could not be taken fully. There are still missing payments.
		/// </summary>
		public virtual bool SendPaymentReminder { get; set; }

		/// <summary>
		/// Option to defer payment reminders
		/// Used to suppress reminder mails in case a waitinglist entry is still processing
		/// </summary>
		public virtual int SendPaymentReminderDelayMin { get; set; }

		/// <summary>
		/// SendDailyOrderStatistics
		/// </summary>
		public virtual bool SendDailyOrderStatistics { get; set; }

		/// <summary>
		/// SendWeeklyOrderStatistics
		/// </summary>
		public virtual bool SendWeeklyOrderStatistics { get; set; }

		/// <summary>
		/// SendMonthlyOrderStatistics
		/// </summary>
		public virtual bool SendMonthlyOrderStatistics { get; set; }



		/// <summary>
		/// ShouldArchiveMails
		/// </summary>
		public virtual bool ShouldArchiveMails { get; set; }


		/// <summary>
		/// MailArchiveDirectory
		/// </summary>
		public virtual string MailArchiveDirectory { get; set; }


		/// <summary>
		/// Used for lissy sms service. Must be a valid dir (available on unc)
		/// LissyOleDirUnc
		/// </summary>
		public virtual string LissyOleDirUnc { get; set; }


		/// <summary>
		/// ArchivePathStrategy
		/// </summary>
		public virtual PathStrategy ArchivePathStrategy { get; set; }


		/// <summary>
		/// MailNotificationRecipients
		/// </summary>
		public virtual List<MailNotificationRecipient> MailNotificationRecipients { get; set; }


		/// <summary>
		/// NotifyDepartment
		/// </summary>
		public virtual bool NotifyDepartment { get; set; }


		/// <summary>
		/// Department email OR person email (depending on the overall vendor strategy and the VendorId within the request)
		/// ConfirmationMailRecipient
		/// </summary>
		public virtual ConfirmationMailRecipient ConfirmationMailRecipient { get; set; }


		/// <summary>
		/// CouponDeliveryMode
		/// </summary>
		public virtual CouponDeliveryMode CouponDeliveryMode { get; set; }


		/// <summary>
		/// Whether to export mails to LL
		/// SendNotificationsToLocalMessageSystem
		/// </summary>
		public virtual bool SendNotificationsToLocalMessageSystem { get; set; }

		/// <summary>
		/// Whether to export mails to LL
		/// SendNotificationsToLocalMessageSystemMatchPattern
		/// </summary>
		public virtual string SendNotificationsToLocalMessageSystemMatchPattern { get; set; }

		/// <summary>
		/// Whether to export mails to LL
		/// SendNotificationsToLocalMessageSystemIncludePatterns
		/// </summary>
		public virtual string[] SendNotificationsToLocalMessageSystemIncludePatterns { get; set; }

		/// <summary>
		/// Whether to export mails to LL
		/// SendNotificationsToLocalMessageSystemExcludePatterns
		/// </summary>
		public virtual string[] SendNotificationsToLocalMessageSystemExcludePatterns { get; set; }


		/// <summary>
		/// LLDir
		/// </summary>
		public virtual string LLDir { get; set; }


		/// <summary>
		/// Determined what version you will have available on your Server-
		/// QuickPdfVersion
		/// </summary>
		public virtual QuickPdfVersion QuickPdfVersion { get; set; }


		/// <summary>
		/// EnableWaitingListNotifications
		/// </summary>
		public virtual bool EnableWaitingListNotifications { get; set; }


		/// <summary>
		/// WaitingListNotificationUrl
		/// </summary>
		public virtual string WaitingListNotificationUrl { get; set; }


		/// <summary>
		/// WaitingListNotificationSchedule
		/// </summary>
		public virtual string WaitingListNotificationSchedule { get; set; }


		/// <summary>
		/// BulkNotifications
		/// </summary>
		public virtual List<SendBulkMails> BulkNotifications { get; set; }


		/// <summary>
		/// BulkBatchSize
		/// </summary>
		public virtual int? BulkBatchSize { get; set; }


		/// <summary>
		/// BulkPauseMin
		/// </summary>
		public virtual int? BulkPauseMin  { get; set; }


		/// <summary>
		/// NoBulkLogOnEmptyJob
		/// </summary>
		public virtual bool NoBulkLogOnEmptyJob { get; set; }


		/// <summary>
		/// DisableAllBulkLogs
		/// </summary>
		public virtual bool DisableAllBulkLogs { get; set; }


		/// <summary>
		/// EnableNewsletterDOI
		/// </summary>
		public virtual bool EnableNewsletterDOI { get; set; }


		/// <summary>
		/// SendNewsletterDOIConfirmation
		/// </summary>
		public virtual bool SendNewsletterDOIConfirmation { get; set; }


		/// <summary>
		/// EnableUserAccountChangedNotification
		/// </summary>
		public virtual bool EnableUserAccountChangedNotification { get; set; }

		/// <summary>
		/// PrivoriaXmlMailRecipient
		/// </summary>
		public virtual string PrivoriaXmlMailRecipient { get; set; }

		/// <summary>
		/// DisableCompanyPasswortResetWhenNotVerified
		/// </summary>
		public virtual bool DisableCompanyPasswortResetWhenNotVerified { get; set; }

		/// <summary>
		/// ShouldSendVerificationConfirmationMail
		/// </summary>
		public virtual bool ShouldSendVerificationConfirmationMail { get; set; }

		/// <summary>
		/// SendOnlineAccessDataLastMinute
		/// </summary>
		public virtual bool SendOnlineAccessDataLastMinute { get; set; }

		/// <summary>
		/// CoursePlanningUpdateMailRecipients
		/// </summary>
		public virtual PlanningUpdateRecipients CoursePlanningUpdateMailRecipients { get; set; }

		/// <summary>
		/// OrderAttachmentLogMode
		/// </summary>
		public virtual OrderAttachmentLogMode OrderAttachmentLogMode { get; set; }

		/// <summary>
		/// MailTemplateHints
		/// </summary>
		public virtual List<MailTemplateHintContainer> MailTemplateHints { get; set; }

		/// <summary>
		/// SmtpClient
		/// </summary>
		public virtual StmpClientEnum SmtpClient { get; set; }

		/// <summary>
		/// ListLabelPreferredPrinter
		/// </summary>
		public virtual string ListLabelPreferredPrinter { get; set; }

		/// <summary>
		/// LecturerContractReviewRecipient
		/// </summary>
		public virtual string LecturerContractReviewRecipient { get; set; }

		/// <summary>
		/// LecturerCourseDateNoteUpdateRecipients
		/// </summary>
		public virtual PlanningUpdateRecipients LecturerCourseDateNoteUpdateRecipients { get; set; }

		public virtual bool ShouldSendCopyToLecturerOnApproveDocument { get; set; }

		/// <summary>
		/// SendBookingConfirmationToSubAttendees
		/// </summary>
		public virtual BookingConfirmationSubAttendeeMode SendBookingConfirmationToSubAttendees { get; set; }
	}


	/// <summary>
	/// MailNotificationRecipient
	/// </summary>
	public class MailNotificationRecipient
	{
		/// <summary>
		/// Name
		/// </summary>
		public virtual string Name { get; set; }

		/// <summary>
		/// MatchPattern
		/// </summary>
		public virtual string MatchPattern { get; set; }

		/// <summary>
		/// Email
		/// </summary>
		public virtual string Email { get; set; }

		/// <summary>
		/// IncludePatterns
		/// </summary>
		public virtual string[] IncludePatterns { get; set; }

		/// <summary>
		/// ExcludePatterns
		/// </summary>
		public virtual string[] ExcludePatterns { get; set; }
	}



	/// <summary>
	/// MailTemplateHintContainer
	/// </summary>
	public class MailTemplateHintContainer
	{
		/// <summary>
		/// Value
		/// </summary>
		public string Value { get; set; }

		/// <summary>
		/// Description
		/// </summary>
		public string Description { get; set; }
	}



	// mandate/debitting settings

	/// <summary>
	/// MandateOptions
	/// </summary>
	public class MandateOptions
	{
		/// <summary>
		/// AutoCreateMandate
		/// </summary>
		public virtual MandateType AutoCreateMandate { get; set; }

		/// <summary>
		/// RequestMandate
		/// </summary>
		public virtual MandateType RequestMandate { get; set; }

		/// <summary>
		/// ElicitSepaMandateFromInvoiceRecipient
		/// </summary>
		public virtual bool ElicitSepaMandateFromInvoiceRecipient { get; set; }

		/// <summary>
		/// DontSendMailMandateRequest
		/// </summary>
		public virtual bool DontSendMailMandateRequest { get; set; }

		/// <summary>
		/// MandateIdTemplate
		/// </summary>
		public virtual string MandateIdTemplate { get; set; }

		/// <summary>
		/// This flag is used to extend a mandate to the last day of the yearly week of the last mandate usage
		/// DoNotDeriveExpiryDateFromLastUsage
		/// </summary>
		public virtual bool DoNotDeriveExpiryDateFromLastUsage { get; set; }


		/// <summary>
		/// With the use of this flag it is possible to extend a reactivated mandate on witch date it should be extended 
		/// ExtendMandateOnRegistration
		/// </summary>
		public virtual ExtendMandateOptions ExtendMandateOnRegistration { get; set; }


		/// <summary>
		/// If this property is set to TRUE so the personnumber is used as mandantnr.
		/// UseDebtorNumberAsMandateId
		/// </summary>
		public virtual bool UseDebtorNumberAsMandateId { get; set; }


		/// <summary>
		/// Allows to skip leading zeros when generating a new debtor number from the customer number.
		/// SkipLeadingZeros
		/// </summary>
		public virtual bool SkipLeadingZeros { get; set; }
	}
}

/*
 * Holds option classes for user accounts, lecturer accounts, course requests, mail links and
 * auditing. All settings are virtual auto-properties that subclasses can override. Only
 * AuditOptions holds logic: each ShouldAudit method combines one action flag with the persistance
 * mode.
 */
using System;

namespace cyvivan.Connect.ServiceModel
{
	/// <summary>
	/// UserAccountOptions
	/// </summary>
	public class UserAccountOptions
	{
		public virtual int? OrderRetentionYears { get; set; }
		public virtual short? WebLoginMarker { get; set; }
		public virtual bool IgnoreWebloginDeletion { get; set; }
		public virtual short? GuestUserMarker { get; set; }
		public virtual PromotionalUseStrategy PromotionalUseStrategy { get; set; }
		public virtual bool AuthenticateBySolriliaInfo { get; set; }
		public virtual string AuthenticateBySolriliaInfoUri { get; set; }
		public virtual string AuthenticateBySolriliaInfoScopeConstraint { get; set; }
		public virtual string AuthenticateBySolriliaInfoClientConstraint { get; set; }
		public virtual NativeLanguageMapping NativeLanguageMapping { get; set; }
		public virtual SurveyPermissionMapping SurveyPermissionMapping { get; set; }
		public virtual bool ListOfflineOrdersInOrderHistory { get; set; }
		public virtual bool SaveOnlyYear { get; set; }
		public virtual ImageCroppingMode ProfileImageCroppingMode { get; set; }
		public virtual DisputedUserNameSearchMode DisputedUserNameSearchMode { get; set; }
		public virtual string BalanceConversionCouponCourseId { get; set; }
	}

	/// <summary>
	/// LecturerAccountOptions
	/// </summary>
	public class LecturerAccountOptions
	{
		public virtual PrivoriaDozVitaMapping PrivoriaVitaMapping { get; set; }
		public virtual LissyDozVitaMapping LissyDozVitaMapping { get; set; }
		public virtual SaveMode PublicDataSaveMode { get; set; }
		public virtual bool UseLissyLogins { get; set; }
		public virtual string DocumentsBasePath { get; set; }
		public virtual BillingMode BillingMode { get; set; }
		public virtual bool CanAccessAttendeeContactInformations { get; set; }
		public virtual string AttendancePresentCode { get; set; }
		public virtual string AttendanceAbsentCode { get; set; }
		public virtual string AttendanceAbsentExcusedCode { get; set; }
	}

	/// <summary>
	/// CourseRequestOptions
	/// </summary>
	public class CourseRequestOptions
	{
		public virtual string TargetPeriod { get; set; }
		public virtual string NumberSequenceName { get; set; }
		public virtual string Marker { get; set; }
		public virtual string PlanningEnabledStateCode { get; set; }
		public virtual string PlanningRequestStateCode { get; set; }
		public virtual string PlanningCompletedStateCode { get; set; }
		public virtual string PlanningConfirmationCourseStatus { get; set; }
	}

	/// <summary>
	/// Links of the web site that mails point to.
	/// </summary>
	public class ActionUrls
	{
		public virtual string DoubleOptInUrl { get; set; }
		public virtual string ResetPasswordBaseLink { get; set; }
	}

	/// <summary>
	/// Which actions are audited; nothing is audited while the persistance mode is None.
	/// </summary>
	public class AuditOptions
	{
		/// <summary>
		/// Gates every ShouldAudit method below, whatever the individual flags say.
		/// </summary>
		public virtual AuditPersistanceMode AuditPersistanceMode { get; set; }
		public virtual bool LecturerAccountActions { get; set; }
		public virtual bool LecturerContractActions { get; set; }
		public virtual bool LecturerCourseActions { get; set; }
		public virtual bool LecturerPlanningActions { get; set; }
		public virtual bool LecturerLoginRequested { get; set; }
		public virtual bool StaffCourseActions { get; set; }
		public virtual bool StaffAttendeeActions { get; set; }
		public virtual bool StaffLoginRequested { get; set; }

		/// <summary>
		/// For example, LecturerAccountActions true gives true for any mode but None, and false
		/// with None; a false flag always gives false.
		/// </summary>
		public bool ShouldAuditLecturerAccountActions() => ShouldAudit(LecturerAccountActions);
		public bool ShouldAuditLecturerContractActions() => ShouldAudit(LecturerContractActions);
		public bool ShouldAuditLecturerCourseActions() => ShouldAudit(LecturerCourseActions);
		public bool ShouldAuditLecturerPlanningActions() => ShouldAudit(LecturerPlanningActions);
		public bool ShouldAuditLecturerLoginRequested() => ShouldAudit(LecturerLoginRequested);
		public bool ShouldAuditStaffCourseActions() => ShouldAudit(StaffCourseActions);
		public bool ShouldAuditStaffAttendeeActions() => ShouldAudit(StaffAttendeeActions);
		public bool ShouldAuditStaffLoginRequested() => ShouldAudit(StaffLoginRequested);

		/// <summary>
		/// The flag is tested first, so the mode is read only for enabled actions.
		/// </summary>
		private bool ShouldAudit(bool action) => action && AuditPersistanceMode != AuditPersistanceMode.None;
	}
}

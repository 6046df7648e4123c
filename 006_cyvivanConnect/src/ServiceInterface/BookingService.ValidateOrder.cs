/*
 * Validates a booking order and fills in its computed values in one pass. It loads course details,
 * computes fees for each non-submodule detail and checks reservation rules, which differ for a new
 * order and an update. It then totals the fees, validates payment, applies coupons, checks
 * promotion codes, runs configured SQL against attendants' dynamic data and checks attachments.
 * Every check records problems with AddValidationError and continues instead of stopping. Fees
 * must exist before the totals, and the totals before payment and coupons.
 * AggregateValidationStatus runs last and the same order instance is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using ServiceStack.Text;
using ServiceStack.Web;
using cyvivan.Connect.ServiceInterface.Promotions;
using cyvivan.Connect.ServiceModel;
using ServiceStack.Logging;

namespace cyvivan.Connect.ServiceInterface
{
    public partial class BookingService : ServiceBase
	{
		#region service logic methods

		/// <summary>
		/// Mutates and returns incomingOrder. A null existingOrder means a new order; otherwise the
		/// incoming order is checked as an edit of it. isCheckout is only passed on to
		/// ValidatePaymentDetails.
		/// </summary>
		private InternalOrder ValidateOrder(
				InternalOrder incomingOrder,
				InternalOrder existingOrder = null,
				bool isCheckout = false)
		{
			// GENERAL VALIDATIONS

			// evaluate order details
			if (incomingOrder.OrderDetails.IsNullOrEmpty())
			{
				incomingOrder.AddValidationError(ValidationErrorCode.OrderDetailsMissing,
						"InternalOrderDetails", Localization.Booking.OrderDetailsMissing);
			}
			else
			{
				// NOTE: Fetch and attach course details for all order details that apply.
				CourseRepo.LoadCourseDetails(DbContext, incomingOrder);

				// Cancellation terms are loaded before the fee loop, so they are already attached
				// when ComputeFees runs.
				if (incomingOrder.IsRegistrationCancellation())
				{
					// populate terms, if cancel
					OrderRepository.LoadCancellationTerms(DbContext, new List<InternalOrder> {incomingOrder});
				}

				// COMPUTE FEES AND FIXED DISCOUNTS
				foreach (var orderDetailInfo in incomingOrder.GetOrderDetailInfos())
				{
					// Perform standard validations for all order details for this order.
					ValidateOrderDetails(orderDetailInfo);

					// Submodule details skip fee computation, so their Fees can stay null; the
					// totals step below filters out null Fees.
					if (orderDetailInfo.IsSubModule == false)
					{
						// CALCULATE FEES and FIXED DISCOUNTS for CourseType.Module
						var csDiscounts = DiscountRepository.GetAllDiscounts(DbContext)
								.ToList();
						orderDetailInfo.OrderDetail.ComputeFees(
								incomingOrder.UserAccount,
								incomingOrder.PaymentDetails,
								this.ConfigurationManager.Settings.BookingOptions,
								csDiscounts
						);
					}
				}

				// END COMPUTE FEES AND FIXED DISCOUNTS

				// RESERVATION
				if (existingOrder == null)
				{
					// New reservation
					if (incomingOrder.IsReservationRequest())
					{
						// A reservation request must be uniform: if any detail is not a
						// reservation request, one error is added and validation still continues.
						if (incomingOrder.OrderDetails.Any(od => !od.IsReservationRequest()))
						{
							incomingOrder.AddValidationError(ValidationErrorCode.OrderRegistrationModeNotMatched,
									nameof(InternalOrderDetail.RegistrationMode),
									"Registration mode must be either RequestReservation or ConfirmReservation for each order details record.");
						}

						// validate ConfirmationBy and ConfirmationBaseLink
						if (!incomingOrder.ConfirmationBy.IsEmpty())
						{
							// A failed lookup is treated like a missing person; both end in the
							// same not-found error below.
							Person user = null;
							try
							{
								user = UserAccountRepository.GetPersonById(DbContext, incomingOrder.ConfirmationBy);
							}
							catch (Exception exc)
							{
								user = null;
							}

							if (user == null)
							{
								incomingOrder.AddValidationError(ValidationErrorCode.ReservationConfirmationPersonNotFound,
										nameof(incomingOrder.ConfirmationBy),
										"Confirmation person with id='{0}' could not be found.".Fmt(
												incomingOrder.ConfirmationBy));
							}


							// The confirmation link is only required when a confirming person was
							// given.
							if (incomingOrder.ConfirmationBaseLink.IsNullOrEmptyAfterTrim())
							{
								incomingOrder.AddValidationError(ValidationErrorCode.ConfirmationLinkMissing,
										nameof(incomingOrder.ConfirmationBaseLink),
										"Confirmation link missing.");
							}
						}
					}
				}
				else /* existingOrder != null */
				{
					// order update
					if (!incomingOrder.IsRegistrationCancellation())
					{
						// Any edit other than a cancellation is only allowed on an existing order
						// that is itself a reservation request or confirmation.
						if (!existingOrder.IsReservationRequest() && !existingOrder.IsReservationConfirmation())
						{
							incomingOrder.AddValidationError(ValidationErrorCode.OrderRegistrationModeNotMatched,
									nameof(InternalOrderDetail.RegistrationMode),
									"Only reservation confirmation requests are allowed to edit existing orders. These existing orders must be of type 'reservation request/confirmation'.");
						}
						else
						{
							if (existingOrder.OrderDetails.Any(od => !od.IsReservationRequest()
																	  && !od.IsReservationConfirmation()))
							{
								incomingOrder.AddValidationError(ValidationErrorCode.OrderRegistrationModeNotMatched,
										nameof(InternalOrderDetail.RegistrationMode),
										"Registration mode must be either RequestReservation or ConfirmReservation for each order details record.");
							}

							// When the incoming order asks to confirm, every one of its details
							// must be a ConfirmReservation record.
							if (incomingOrder.IsReservationConfirmation())
							{
								// only pay attention to the incoming order, which in this case represents a request
								// from the client to confirm the reservation.

								//  all incoming records must be of type ConfirmReservation
								if (incomingOrder.OrderDetails.Any(od => !od.IsReservationConfirmation()))
								{
									incomingOrder.AddValidationError(ValidationErrorCode.OrderRegistrationModeNotMatched,
											nameof(InternalOrderDetail.RegistrationMode),
											"Registration mode must be either RequestReservation or ConfirmReservation for each order details record.");
								}
							}
						}
					}

					// This check also applies to cancellations: an update may not move the order
					// to another user account.
					if (existingOrder.UserAccountId != incomingOrder.UserAccountId)
					{
						incomingOrder.AddValidationError(ValidationErrorCode.UserAccountIdMismatch,
								nameof(incomingOrder.OrderDetails),
								Localization.Booking.UserAccountIdMismatch.Fmt(existingOrder.OrderId));
					}

					// Details are compared by position, not matched by id. For example, existing
					// [A, B] against incoming [B, A] has equal counts but gives two CourseId
					// mismatch errors.
					if (existingOrder.OrderDetails.IsNullOrEmpty()
					 || existingOrder.OrderDetails.Count != incomingOrder.OrderDetails.Count)
					{
						incomingOrder.AddValidationError(ValidationErrorCode.OrderDetailsCountMismatch,
								nameof(incomingOrder.OrderDetails), Localization.Booking.OrderDetailsCountMismatch);
					}
					else
					{
						for (var i = 0; i < existingOrder.OrderDetails.Count; i++)
						{
							if (existingOrder.OrderDetails[i].CourseId != incomingOrder.OrderDetails[i].CourseId)
							{
								incomingOrder.AddValidationError(ValidationErrorCode.OrderDetailsCourseIdMismatch,
										nameof(incomingOrder.OrderDetails),
										Localization.Booking.OrderDetailsCourseIdMismatch.Fmt(
												existingOrder.OrderDetails[i].CourseId,
												incomingOrder.OrderDetails[i].CourseId));
							}
						}
					}
					// Attendants are compared the same way: first the counts, then InternalId
					// position by position.
					var incomingInternalsIds = incomingOrder.GetAttendants().ToArray();
					var existingInternalIds = existingOrder.GetAttendants().ToArray();
					if (incomingInternalsIds.Length != existingInternalIds.Length)
					{
						incomingOrder.AddValidationError(ValidationErrorCode.AttendantsCountMismatch,
								nameof(incomingOrder.OrderDetails),
								Localization.Booking.AttendantsCountMismatch);
					}
					else
					{
						for (var i = 0; i < incomingInternalsIds.Length; i++)
						{
							if (incomingInternalsIds[i].InternalId != existingInternalIds[i].InternalId)
							{
								incomingOrder.AddValidationError(ValidationErrorCode.AttendantsInternalIdMismatch,
										nameof(incomingOrder.OrderDetails),
										Localization.Booking.AttendantsInternalIdMismatch.Fmt(
											incomingInternalsIds[i],
											existingInternalIds[i].InternalId,
											incomingInternalsIds[i].InternalId));
							}
						}
					}
				}

				// END RESERVATION
			}

			// TOTALS

			incomingOrder.TotalFees = (incomingOrder.OrderDetails ?? Enumerable.Empty<InternalOrderDetail>())
					.Where(x => x.Fees != null)
					.Select(x => x.Fees)
					.ComputeTotal(true);

			// PAYMENT
			ValidatePaymentDetails(incomingOrder, existingOrder, isCheckout);

			// APPLY COUPONS
			if (incomingOrder.RedeemedCoupons.NotNullOrEmpty())
			{
				// Duplicates are keyed by Number, or by "|#|" plus VerificationCode when Number is
				// null. Finding duplicates only adds an error; every coupon is still tried below.
				if (incomingOrder.RedeemedCoupons
						.Select(x => x.Number ?? "|#|" + x.VerificationCode)
						.Distinct()
						.Count() != incomingOrder.RedeemedCoupons.Count)
				{
					incomingOrder.AddValidationError(ValidationErrorCode.DuplicateCoupons,
							nameof(InternalOrder.RedeemedCoupons),
							Localization.Coupon.DuplicateCoupons);
				}

				// apply coupons which have closest expirity date first
				incomingOrder.RedeemedCoupons = incomingOrder.RedeemedCoupons
						.OrderBy(x => x.ExpirationDate)
						.ToList();

				// The loop runs over the list sorted by expiration date, so credit is spent from
				// the soonest-expiring coupon first.
				for (var i = 0; i < incomingOrder.RedeemedCoupons.Count; i++)
				{
					var redeemedCoupon = incomingOrder.RedeemedCoupons[i];

					if (TryValidateCoupon(incomingOrder, redeemedCoupon?.Number, redeemedCoupon?.VerificationCode,
							out var coupon))
					{
						// Each coupon covers at most what is still owed. With a fee of 50, coupon
						// A (credit 30) pays 30 and leaves 20; coupon B (credit 40) then pays only
						// 20 and leaves 0. TotalFee.Value assumes the total has a value here.
						var amount = Math.Min(coupon.RemainingCredit, incomingOrder.TotalFees.TotalFee.Value);

						incomingOrder.TotalFees.AmountPaid += amount;
						incomingOrder.TotalFees.TotalFee -= amount;

						// The request entry is replaced by the validated coupon object, so the
						// order keeps the coupon as TryValidateCoupon returned it.
						incomingOrder.RedeemedCoupons[i] = coupon;
					}
				}
			}

			// APPLY PROMOTION CODE

			if (incomingOrder.RedeemedPromotions.NotNullOrEmpty())
			{
				foreach (var code in incomingOrder.RedeemedPromotions)
				{
					try
					{
						// Each code is checked on its own. Only cyvivanConnectException is caught
						// and turned into an error recorded under RedeemedCoupons with recovered
						// set to false; any other exception propagates.
						PromotionValidator.Validate(DbContext, code.Code, incomingOrder.UserAccountId);
					}
					catch (cyvivanConnectException e)
					{
						log.Warn("Promotion code invalid: " + e.Message + " (" + e.ErrorCode + ")");

						// immediately adding all promotion validation errors as non-warnings for now
						incomingOrder.AddValidationError(ValidationErrorCode.InvalidPromotionCode,
							nameof(InternalOrder.RedeemedCoupons), e.Message, recovered: false);
					}
				}
			}

			// CHECK DYNAMIC BOOKING DATA IF APPLICABLE
			ValidateDynamicBookingData(DbContext, incomingOrder);

			
			// An attachment is mandatory when any course option on the order includes
			// RequireAttachment.
			bool isFileManditory = incomingOrder.HasCourseValidationOptions() && incomingOrder.GetAllCourseValidationOptions().Contains(ValidationOptions.RequireAttachment); 
			
			if(isFileManditory &&  incomingOrder.Attachments.IsNullOrEmpty())
			{
				incomingOrder.AddValidationError(ValidationErrorCode.AttachmentRequired,
					nameof(incomingOrder.Attachments),
					"Anhang ist erforderlich.");
			}

		
			if (incomingOrder.Attachments.NotNullOrEmpty())
			{
				// The temp attachments directory is listed once and the listing is reused for
				// every attachment.
				DirectoryInfo tempDir = new DirectoryInfo(Path.Combine(PathHelper.CyvivanConnect_TempDir, "Attachments"));
				FileInfo[] allFilesInfo = tempDir.GetFiles();

				foreach(AttachmentInfo attInfo in incomingOrder.Attachments) {

					// When the stored path is empty or no longer exists, the attachment still
					// counts as present if any temp file name contains its Id, ignoring case.
					if(String.IsNullOrEmpty(attInfo.FullPath) || !File.Exists(attInfo.FullPath))
					{
						var fileExists = allFilesInfo.Any(fi => fi.Name.ToLower().Contains(attInfo.Id.ToLower()) );

						if (!fileExists)
						{
							// The error names the course, the person and the indexed field, so the
							// client can point at the exact attachment.
							incomingOrder.AddValidationError(ValidationErrorCode.AttachmentFileNotFound,
								attInfo.CourseId,
								attInfo.PersonId,
								$"{nameof(incomingOrder.Attachments)}[{attInfo?.Id}]",
								$"Anhang '{attInfo.FileName}' liegt nicht mehr vor. Bitte laden Sie das Dokument erneut hoch.");
						}
					}
					
				}
				
			}




			// Runs after every check so it sees every error added above.
			incomingOrder.AggregateValidationStatus();

			return incomingOrder;
		}

		/// <summary>
		/// Checks each attendant's dynamic data with two configured SQL templates: one validation
		/// query and one comma-separated list of parameter names. It does nothing when the order
		/// has no details or either template is missing or blank. For each attendant, any non-null
		/// string in the result row's column for a listed parameter becomes an error message under
		/// that parameter's name.
		/// </summary>
		private void ValidateDynamicBookingData(IOrmLiteDbContext dbContext, InternalOrder incomingOrder)
		{
			var validationQuery = ConfigurationManager.SqlTemplates.GetQuery("Booking", "ValidateDynamicData");
			var paramsQuery = ConfigurationManager.SqlTemplates.GetQuery("Booking", "DynamicDataParamsList");

			if (incomingOrder.OrderDetails.IsNullOrEmpty())
				return;

			if (validationQuery == null || string.IsNullOrWhiteSpace(validationQuery.Statement))
				return;

			if (paramsQuery == null || string.IsNullOrWhiteSpace(paramsQuery.Statement))
				return;

			foreach (var od in incomingOrder.OrderDetails.Where(x => !x.Attendants.IsNullOrEmpty()))
			{
				foreach (var att in od.Attendants)
				{
					// Attendants that are null or have no dynamic data are skipped entirely.
					if (att?.DynamicData == null || att.DynamicData.IsNullOrEmpty())
						continue;

					// Keys are case-insensitive, so "Age" and "age" collapse into one parameter
					// and the later value wins.
					var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

					foreach (var kv in att.DynamicData)
					{
						parameters[kv.Key] = kv.Value as object;
					}

					// For example, a statement of "Age, Zip" gives the names Age and Zip.
					var requiredParams = paramsQuery.Statement
						.Split(',')
						.Select(x => x.Trim())
						.ToList();

					foreach (var p in requiredParams)
					{
						// Listed parameters the attendant did not supply are bound as null, so the
						// query can always reference every listed name.
						if (!parameters.ContainsKey(p))
						{
							parameters[p] = null;
						}
					}

					// Run validation query
					var row = dbContext
					   .DynamicQuery(validationQuery.Statement, parameters)
					   .FirstOrDefault();

					// Extract validation results and register errors
					foreach (var p in requiredParams)
					{
						// If the query returns no row, nothing is reported. Null or non-string
						// values in the row are ignored, so only a string result marks a failed
						// condition.
						if (row != null && row.TryGetValue(p, out var val))
						{
							if (val != null)
							{
								var valString = val as string;
								if (valString != null)
								{
									incomingOrder.AddValidationError(ValidationErrorCode.CustomConditionNotMatched,
											od.CourseId,
											att.PersonId,
											p,
											valString);
								}
							}
						}
					}
				}

			}
		}
		#endregion
	}
}

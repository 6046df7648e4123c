/*
 * Declares the booking operations: validating and processing orders, taking or changing their
 * payment, and registering cooperation participants. It also covers storing attendee dynamic data
 * in bulk and working with a user's balance. Every method receives the caller's IOrmLiteDbContext
 * as its first argument, so the caller decides which database context the work runs on.
 */
using cyvivan.Connect.ServiceModel;
using System.Collections.Generic;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IBookingRepository
    {
        void ValidateOrderDetail(IOrmLiteDbContext dbContext, InternalOrderDetailInfo orderDetailInfo);
        void ProcessOrder(IOrmLiteDbContext dbContext, InternalOrder internalOrder);
        /// <summary>
        /// Takes the same arguments as ProcessOrder, but returns a list of strings to the caller
        /// instead of nothing.
        /// </summary>
        List<string> ProcessSupervisedOrder(IOrmLiteDbContext dbContext, InternalOrder internalOrder);
        void AcceptPayment(IOrmLiteDbContext dbContext, InternalOrder order, EpaymentTransactionInfo epaymentTransactionInfo);
        void ChangePayment(IOrmLiteDbContext DbContext, InternalOrder order, PaymentDetails newPaymentDetails);
        /// <summary>
        /// Both flags are required, so every caller must decide on masterSignup and skipImportDate.
        /// </summary>
        void ProcessExternalCooperationRegistrations(IOrmLiteDbContext dbContext, GlobalId masterCourseId, List<CooperationParticipant> cooperationParticipants, bool masterSignup, bool skipImportDate);
        List<AttendeeDynamicDataContainer> BulkSetAttendeeDynamicData(IOrmLiteDbContext dbContext, List<AttendeeDynamicDataContainer> dynamicAttendeeData);
        void ValidateUserBalance(IOrmLiteDbContext dbContext, GlobalId userAccountId);
        int SignupVariableCouponCourse(IOrmLiteDbContext dbContext, string balanceConversionCouponCourseId, decimal balance, GlobalId userAccountId);
        /// <summary>
        /// allowPartialPayment defaults to false, so callers that omit it pass false.
        /// </summary>
        void PayRegistrationWithUserBalance(IOrmLiteDbContext dbContext, GlobalId userAccountId, int internalRegId, bool allowPartialPayment = false);
    }
}

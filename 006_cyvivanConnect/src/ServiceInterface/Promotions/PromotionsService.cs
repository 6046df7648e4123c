/*
 * exposes promotion code validation as a service, handing the request's code, the session's user
 * account id and the service's DbContext to the injected validator and wrapping its result in the
 * response.
 */
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface.Promotions
{
    public class PromotionsService : ServiceBase
    {
        private readonly PromotionValidator _validator;

        public PromotionsService(PromotionValidator validator)
        {
            _validator = validator;
        }

        /// <summary>
        /// validates a promotion code for the requesting user account and returns its code info.
        /// </summary>
        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.User, RequireAdmin = false)]
        public ValidatePromotionCodeResponse Any(ValidatePromotionCode req)
        {
            // a null request passes a null code, and a missing request or session passes
            // GlobalId.Empty as the account id.
            return new ValidatePromotionCodeResponse
            {
                CodeInfo = _validator.Validate(DbContext, req?.Code, req?.Session?.UserAccountId ?? GlobalId.Empty)
            };
        }
    }
}

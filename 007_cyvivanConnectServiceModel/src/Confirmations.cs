/*
 * Request and response messages for confirmation tokens: updating a token's state, fetching one
 * confirmation, paging through several, and confirming a partial-billing request.
 * UpdateConfirmationState and GetConfirmation are authenticated and both carry the same MqRequest
 * arguments on the "etc" queue. ConfirmPartialBillingRequest derives from RequestBase instead and
 * uses the "auth" queue. GetConfirmationsRequest declares a route but no MqRequest attribute.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [Api ("Update Confirmation State for the given Token.")]
    [Route ("/UpdateConfirmationState")]
    [MqRequest ("etc", false, 15000, 5)]
    public class UpdateConfirmationState : AuthenticatedRequest<UpdateConfirmationStateResponse>
    {
        /// <summary>
        /// Token is marked [NotNull]; the state and note that follow are applied to the
        /// confirmation this token selects.
        /// </summary>
        [NotNull]
        [ApiMember (Name = "Token", DataType = "string", Description = "Token", IsRequired = true)]
        [DataMember]
        public string Token { get; set; }

        [ApiMember (Name = "ConfirmationState", DataType = "ConfirmationState", Description = "ConfirmationState", IsRequired = true)]
        [DataMember]
        public ConfirmationState ConfirmationState { get; set; }

        [ApiMember (Name = "Note", DataType = "string", Description = "Note", IsRequired = false)]
        [DataMember]
        public string Note { get; set; }
    }

    public class UpdateConfirmationStateResponse : ResponseBase
    {

    }

    /// <summary>
    /// Lookup needs both the token and the context type, so the same token under another
    /// DataContextType is a separate query.
    /// </summary>
    [Api ("Get Confirmation for the given Token.")]
    [Route ("/GetConfirmation")]
    [MqRequest ("etc", false, 15000, 5)]
    public class GetConfirmation : AuthenticatedRequest<GetConfirmationResponse>
    {
        [NotNull]
        [ApiMember (Name = "Token", DataType = "string", Description = "Token", IsRequired = true)]
        [DataMember]
        public string Token { get; set; }

        [ApiMember (Name = "ContextType", DataType = "ConfirmationContextType", Description = "ContextType", IsRequired = true)]
        [DataMember]
        public ConfirmationContextType DataContextType { get; set; }
    }

    [DataContract]
    public class GetConfirmationResponse : ResponseBase
    {
        /// <summary>
        /// The returned Confirmation never includes DataContextObject, because that property is
        /// excluded from serialization.
        /// </summary>
        [DataMember]
        public Confirmation Confirmation { get; set; }
    }

    [Api ("Get Confirmations for the given user/courseids/lecturerid")]
    [DataContract]
    [Route ("/GetPendingConfirmation")]
    public class GetConfirmationsRequest: AuthenticatedRequest<GetConfirmationsResponse>, IPageableRequest
    {
        [DataMember]
        [ApiMember(Name = "LecturerAccountId", IsRequired = true, Description = "LecturerAccountId", DataType = "GlobalId")]
        public GlobalId LecturerAccountId { get; set; }

        [DataMember]
        [ApiMember(Name = "CourseIds", IsRequired = true, Description = "CourseIds", DataType = "List<GlobalId>")]
        public List<GlobalId> CourseIds { get; set; }

        [DataMember]
        [ApiMember(Name = "IgnoreStaffer", IsRequired = true, Description = "IgnoreStaffer", DataType = "bool")]
        public bool IgnoreStaffer { get; set; }

        [DataMember]
        [ApiMember(Name = "confirmationStates", IsRequired = true, Description = "confirmationStates", DataType = "List<ConfirmationState>")]
        public List<ConfirmationState> ConfirmationStates { get; set; }

        [ApiMember (Name = "ContextType", DataType = "ConfirmationContextType", Description = "ContextType", IsRequired = true)]
        [DataMember]
        public ConfirmationContextType DataContextType { get; set; }

        /// <summary>
        /// PageSize and PageNumber are nullable ints, so a request can arrive without either value.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "PageSize", IsRequired = true, Description = "Page size", DataType = "int")]
        public int? PageSize { get; set; }

        [DataMember]
        [ApiMember(Name = "PageNumber", IsRequired = true, Description = "Page number", DataType = "int")]
        public int? PageNumber { get; set; }
    }

    [DataContract]
    public class GetConfirmationsResponse : PagedResponse<Confirmation>
    {
    }

    [Api ("Accepts the DOI for the given Token.")]
    [Route ("/ConfirmPartialBillingRequest")]
    [MqRequest ("auth", false, 15000, 5)]
    public class ConfirmPartialBillingRequest : RequestBase<ConfirmPartialBillingRequestResponse>
    {
        [NotNull]
        [ApiMember (Name = "Token", DataType = "string", Description = "Token", IsRequired = true)]
        public string Token { get; set; }
    }

    public class ConfirmPartialBillingRequestResponse : ResponseBase
    {
    }
}

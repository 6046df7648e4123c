/*
 * Defines the message that accepts a newsletter double opt-in for a token, and its empty response.
 * Success or failure travels in ResponseBase.
 */
using System;

using ServiceStack;

using cyvivan.Platform.ServiceModel;


namespace cyvivan.Connect.ServiceModel
{
    [Api (Description = "Accepts the DOI for the given Token.")]
    [Route ( "/ConfirmNewsletterDOI" )]
    [MqRequest ( "auth", false, 15000, 5 )]
    public class ConfirmNewsletterDOI : RequestBase<ConfirmNewsletterDOIResponse>
    {
        /// <summary>
        /// Marked NotNull as well as required: a request without a token is not valid.
        /// </summary>
        [NotNull]
        [ApiMember (Name = "Token", DataType = "string", Description = "Token", IsRequired = true)]
        public String                           Token { get; set; }
    }

    public class ConfirmNewsletterDOIResponse : ResponseBase
    {
    }
}

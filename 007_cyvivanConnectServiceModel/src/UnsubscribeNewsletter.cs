/*
 * Defines the one-way form of the newsletter unsubscribe request, with its own route and queue,
 * and an empty response type.
 */
using System.Runtime.Serialization;

using ServiceStack;

using cyvivan.Platform.ServiceModel;

namespace cyvivan.Connect.ServiceModel
{
    [Api (Description = "Unsubscribe from newsletter (oneway)")]
    [Route ("/newsletter/unsubscribe/oneway")]
    [DataContract]
    [MqRequest ( "etc_oneway", true, 0, 1 )]
    public class UnsubscribeNewsletterOneWay : UnsubscribeNewsletter, IHasOneWay
    {
        /// <summary>
        /// Implements IHasOneWay. When true, no reply is expected.
        /// </summary>
        [DataMember]
        public bool OneWay { get; set; }
    }

    [DataContract]
    public class UnsubscribeNewsletterResponse : ResponseBase
    {
    }
}

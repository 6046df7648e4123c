/*
 * Puts German help texts on the two action URL settings inherited from ActionUrls so a property
 * editor can show them. ToString returns a fixed caption rather than a localized one.
 */
using System.ComponentModel;
using cyvivan.Connect.Configuration.Localization;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Configuration.AnnotatedOptions
{
    [Description("Urls für Aktionen READONLY")]
    public class AnnotatedActionUrls : ActionUrls
    {
        [Description("DoubleOptIn Url.")]
        public override string DoubleOptInUrl { get; set; }

        [Description("Fallback URL beim Zurücksetzen des Passworts, wenn Homepage keinen eigenen Wert übergibt.")]
        public override string ResetPasswordBaseLink { get; set; }

        public override string ToString()
        {
            return "ActionUrls";
        }
    }
}

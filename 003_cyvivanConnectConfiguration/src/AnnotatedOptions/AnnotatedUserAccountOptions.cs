/*
 * Adds German help texts to the user-profile settings of UserAccountOptions. They cover
 * order-history retention, markers for new web-login and guest records, and external
 * authentication through a web service. They also cover field mappings for native language and
 * survey permission, image cropping, user-name conflict checks and a course id for turning credit
 * into a coupon. Every property is an auto-property override, so its value lives in this class's
 * own backing field, and ToString supplies a caption from Localization_Settings.
 */
using System.ComponentModel;
using cyvivan.Connect.Configuration.Localization;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Configuration.AnnotatedOptions
{
    [Description("Verhalten für Benutzerprofil konfigurieren")]
    public class AnnotatedUserAccountOptions : UserAccountOptions
    {
        /// <summary>
        /// Being nullable, an unset value stays distinct from 0; the help text asks how many years
        /// back the profile's order history may reach.
        /// </summary>
        [Description("Wie viele Jahre darf die Anmeldehistorie im Benutzerprofil zurückgehen?")]
        public override int? OrderRetentionYears { get; set; }

        /// <summary>
        /// Nullable short, so no number can mean no marker; the number must match a marker defined
        /// in Privoria.
        /// </summary>
        [Description("Sollen neue WEB-Login-Teilnehmerdatensätze ein Kennzeichen erhalten? Die zugehörige Kennzeichen-Nummer aus Privoria muss hier eingetragen werden.")]
        public override short? WebLoginMarker { get; set; }

        [Description("Ignoriert die Löschung des Weblogins bei der Anfrage zur Löschung des Useraccounts.")]
        public override bool IgnoreWebloginDeletion { get; set; }

        /// <summary>
        /// Uses the same nullable short convention as WebLoginMarker, applied to participant
        /// records created through guest registration.
        /// </summary>
        [Description("Sollen durch Gastanmeldung angelegte neue Teilnehmerdatensätze ein Kennzeichen erhalten? Die zugehörige Kennzeichen-Nummer aus Privoria muss hier eingetragen werden.")]
        public override short? GuestUserMarker { get; set; }

        /// <summary>
        /// Per its help text, Disabled blocks promotional use altogether, while None takes over the
        /// values passed in from the homepage.
        /// </summary>
        [Description("LISSY-spezifisch: Sollen die Kommunikationsdatensätze automatisch zur öffentlichen Verwendung freigegeben werden? (Mit der Option 'Disabled' wird die Verwendung grundsätzlich blockiert. Die Option 'None' übernimmt die von der Homepage übergebenen Werte.)")]
        public override PromotionalUseStrategy PromotionalUseStrategy { get; set; }

        [Description("Sollen die Benutzer über SOLRILIA-Info authentifiziert werden?")]
        public override bool AuthenticateBySolriliaInfo { get; set; }

        /// <summary>
        /// This URI and the two constraint strings below relate to AuthenticateBySolriliaInfo; the
        /// constraints are marked optional in their help texts.
        /// </summary>
        [Description("URI für Webservice zur Authentifizierung von SOLRILIA-Benutzern.")]
        public override string AuthenticateBySolriliaInfoUri { get; set; }

        /// <summary>
        /// Optional scope filter for the external authentication; ClientConstraint below filters by
        /// client id in the same way.
        /// </summary>
        [Description("Optional: Ext. Authentifizierung bei auf Calls mit bestimmer Scope verwenden")]
        public override string AuthenticateBySolriliaInfoScopeConstraint { get; set; }

        [Description("Optional: Ext. Authentifizierung bei auf Calls mit bestimmer ClientId verwenden")]
        public override string AuthenticateBySolriliaInfoClientConstraint { get; set; }

        [Description("In welchem Feld soll die Muttersprache gespeichert werden?")]
        public override NativeLanguageMapping NativeLanguageMapping { get; set; }

        [Description("In welchem Feld soll die Erlaubnis zur Kundenbefragung gespeichert werden?")]
        public override SurveyPermissionMapping SurveyPermissionMapping { get; set; }

        [Description("Sollen im TN-Profile auch Nicht-Online-Anmeldungen ausgegeben werden (, d.h. telefonisch, persönlich, o.ä.)?")]
        public override bool ListOfflineOrdersInOrderHistory { get; set; }

        /// <summary>
        /// The help text ties this option to Privoria.
        /// </summary>
        [Description("Soll nur das Geburtsjahr gespeichert werden (Privoria)?")]
        public override bool SaveOnlyYear { get; set; }

        [Description("Sollen Profil Bilder zugeschnitten werden?")]
        public override ImageCroppingMode ProfileImageCroppingMode { get; set; }

        [Description("Moodle: Wie sollen Benutzer-Namen auf mögliche Konflikte geprüft werden?")]
        public override DisputedUserNameSearchMode DisputedUserNameSearchMode { get; set; }

        /// <summary>
        /// This is stored as a string, not a number; the help text names it as the course id used
        /// when converting credit into a coupon.
        /// </summary>
        [Description("KursId zum Umwandeln von Guthaben in einen Coupon.")]
        public override string BalanceConversionCouponCourseId { get; set; }

        public override string ToString()
        {
            return Localization_Settings.UserAccountOptionsLabel;
        }
    }
}

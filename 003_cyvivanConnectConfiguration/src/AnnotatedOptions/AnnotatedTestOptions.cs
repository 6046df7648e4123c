/*
 * Adds German help texts to three TestOptions switches: simulated mail delivery, sending every
 * mail to one address, and rolling back registrations. ToString returns a caption from
 * Localization_Settings.
 */
using System.ComponentModel;
using cyvivan.Connect.Configuration.Localization;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Configuration.AnnotatedOptions
{
    [Description("Testeinstellungen")]
    public class AnnotatedTestOptions : TestOptions
    {
        [Description("Soll Mail-Versand nur simuliert werden? (Email werden erstellt, aber nicht versandt.)")]        
        public override bool MockMailDelivery { get; set; }

        [Description("Alle Emails an die eingetragene Email-Adresse schicken.")]
        [TypeConverter(typeof(MailConverter))]
        public override string OverwriteMailTo { get; set; }

        /// <summary>
        /// Per its help text, every registration is undone by a rollback, so none is kept.
        /// </summary>
        [Description("Alle Anmeldungen per Rollback rückgängig machen.")]
        public override bool RollbackRegistrations { get; set; }

        public override string ToString()
        {
            return Localization_Settings.TestOptionsLabel;
        }
    }
}

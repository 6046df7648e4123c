/*
 * Subclasses MandateOptions to attach Description text and a localized ToString label to the SEPA
 * mandate settings. These cover automatic creation, mail requests, the reference format and expiry
 * handling. The overrides are auto-properties with their own backing fields and add no logic.
 * AutoCreateMandate and RequestMandate share the MandateType enum, whose described values are
 * None, OneOff and Recurring.
 */
using System.ComponentModel;
using cyvivan.Connect.ServiceModel;
using cyvivan.Connect.Configuration.Localization;

namespace cyvivan.Connect.Configuration.AnnotatedOptions
{
    [Description("SEPA-Mandate erstellen")]
    public class AnnotatedMandateOptions : MandateOptions
    {
        [Description("Soll bei fehlendem Lastschriftmandat automatisch ein Sepa-Mandat in der Datenbank für die Internetanmeldung angelegt werden? (None=Nie; OneOff=>Einmaliges Mandat; Recurring=Wiederkehrendes Mandat;)")]
        public override MandateType AutoCreateMandate { get; set; }

        [Description("Soll bei fehlendem Lastschriftmandat automatisch ein Sepa-Mandat per Mail angefordert werden?")]
        public override MandateType RequestMandate { get; set; }
        
        [Description("Soll bei Überweisungen auch eine Lastschriftmandatsanforderung an den Teilnehmer geschickt werden, um den Mandatsbestand aufzubauen?")]
        public override bool ElicitSepaMandateFromInvoiceRecipient { get; set; }

        [Description("Soll eine Mandatsanforderung generiert, aber nicht in einer separaten Email verschickt werden? (Die generierte Mandatsreferenz kann z.B. im Mail-Template der Buchungsbestätigung ausgegeben werden.)")]
        public override bool DontSendMailMandateRequest { get; set; }

        /// <summary>
        /// Composite-format template with indexed placeholders. Filling {0} to {3} with A, B, C and
        /// D yields 'AB:CD' from the standard form and 'ABD' from the alternative, which also drops
        /// {2}.
        /// </summary>
        [Description("Abweichender Aufbau für SEPA-Mandatsreferenz. Std: {0}{1}:{2}{3} Alternative ohne Doppelpunkt: {0}{1}{3}")]
        public override string MandateIdTemplate { get; set; }

        [Description("Soll die automatische Berechnung des Mandat-Ablaufsdatums deaktiviert werden? (Privoria). Nur im Notfall benutzen.")]
        public override bool DoNotDeriveExpiryDateFromLastUsage { get; set; }

        [Description("Soll das SEPA-Mandats bereits mit dem Eingang der Buchung verlängert werden? (Auf Privoria-Seite wird dazu das Datum der Mandatsanlage auf das aktuelle Tagesdatum gesetzt.)")]
        public override ExtendMandateOptions ExtendMandateOnRegistration { get; set; }

        [Description("Soll die Debitor-Nr. als SEPA-Mandatsreferenz genutzt werden? (zusammen mit Option 'BookingOptions.StoreDebtorNumberInPerson')")]
        public override bool UseDebtorNumberAsMandateId { get; set; }

        /// <summary>
        /// Applies to the {1} part of MandateIdTemplate, so the two settings must be read together
        /// when changing the reference format.
        /// </summary>
        [Description("Sepa-Mandatsreferenz nicht mit Nullen auffüllen (Part {1} aus MandateIdTemplate)")]
        public override bool SkipLeadingZeros { get; set; }

        public override string ToString()
        {
            return Localization_Settings.MandateOptionsLabel;
        }
    }
}

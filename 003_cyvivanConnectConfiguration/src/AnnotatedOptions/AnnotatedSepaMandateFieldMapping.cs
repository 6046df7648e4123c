/*
 * Gives the name and optional description of a field mapping for reading SEPA-mandate QR codes
 * German help texts. Both properties forward to the base class storage, and ToString returns a
 * fixed German caption.
 */
using System.ComponentModel;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Configuration.AnnotatedOptions
{
    public class AnnotatedSepaMandateFieldMapping : SepaMandateFieldMapping
    {
        [Description("Feldname für Mapping, z.B. ANMELD_ID, TEILN_IBAN, etc.")]
        public override string Name { get => base.Name; set => base.Name = value; }

        [Description("Optional: Beschreibung für Feld")]
        public override string Description { get => base.Description; set => base.Description = value; }

        public override string ToString()
        {
            return "Felder zum Auslesen von QR-Codes für SEPA-Mandate.";
        }
    }
}

/*
 * Adds German help texts to the guest-registration search and merge settings of
 * SearchOptionsConfig for a property editor. The three thresholds are percentages meant to lie
 * between 0 and 100, and text for them passes through IntConverter. Their help texts give 80 as
 * the standard and suggest setting the warning threshold slightly below the person threshold. All
 * properties are auto-property overrides that hold their own values.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using cyvivan.Connect.Configuration.Localization;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Configuration.AnnotatedOptions
{
    [Description("Suche bei Gastanmeldung konfigurieren")]
    public class AnnotatedSearchOptionsConfig : SearchOptionsConfig
    {
        [Description("Soll keine autom. Suche und Zusammenführung bei Gastanmeldungen durchgeführt werden?")]
        public override bool NoSearch { get; set; }

        [Description("Ab diesem Wert (0-100%) wird von einer übereinstimmenden Bankverbindung ausgegangen. (Standard=80%)")]
        [TypeConverter(typeof(IntConverter))]
        public override int FindBankThreshold { get; set; }

        [Description("Ab diesem Wert (0-100%) wird von einem übereinstimmenden Personendatensatz ausgegangen. (Standard=80%)")]
        [TypeConverter(typeof(IntConverter))]
        public override int FindPersonThreshold { get; set; }

        /// <summary>
        /// Unlike the other two thresholds this one is nullable, so it can be left unset; with
        /// FindPersonThreshold at 80 and this at 70, a score of 75 reaches the warning value but
        /// not the match value.
        /// </summary>
        [Description("Ab diesem Wert (0-100%) wird bei der Dubletten-Prüfung beim Anlegen einen neuen Person eine Warnmeldung geschickt. Sollte etwas geringer als FindPersonThreshold sein, z.B. 70 %.")]
        [TypeConverter(typeof(IntConverter))]
        public override int? FindPersonWarningThreshold { get; set; }

        [Description("Sollen vorhandene Login-Datensätze von der autom. Dublettenzusammenführung bei der Gastanmeldung augeschlossen werden?")]
        public override bool ExcludeLoginsFromSearch { get; set; }
                
        [Description("Sollen beim Merge von Personen keine Kontaktdaten überschrieben werden?")]
        public override bool DoNotOverwriteAnyContactData { get; set; }

        /// <summary>
        /// This is one free-text string; its help text says field names are matched by containment,
        /// so "FirstName, City" would keep those two fields from being overwritten.
        /// </summary>
        [Description("Beim Merge von Kontaktdaten werden die Werte aus diesem Feld (match über contains) nicht überschrieben.\r\nMögliche Felder (contains): Salutation, Title, FirstName, LastName, Gender, DateOfBirth\r\nPostalCode, City, State, Street, StreetNumber, Country, CareOf\r\nLanguage, LevelOfEducation, Nationality\r\nBarred, BarredDueTo, TimeZone, Culture, DefaultDiscountDetail")]
        public override string DoNotOverwriteTheseContactFields { get; set; }

        [Description("Zusätzliche Prüfung der Email bei der Personensuche. (None=deaktiviert, Empty= Bestehende Personen ohne Email erlaubt, ansonten wie All, All= Alle Mails der neuen Person müssen übereinstimmen)")]
        public override EmailMatchStrategyEnum EmailMatchStrategy { get; set; }

        public override string ToString()
        {
            return Localization_Settings.SearchOptionsConfigLabel;
        }
    }
}

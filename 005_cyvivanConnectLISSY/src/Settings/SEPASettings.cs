/*
 * Groups the SEPA direct-debit settings, each property bound through its Setting attribute to a
 * config id from 420 to 427 and typed as int, bool or string. SettingsBase's constructor discovers
 * these properties by reflection, and Load fills them. Buchungstage is a derived view that parses
 * the comma-separated string stored under id 427.
 */
using System;
using System.Collections.Generic;

namespace cyvivan.Connect.LISSY.Settings
{
    [SettingsContainer]
    public class SEPASettings : SettingsBase
    {
        [Setting(420, "Prenotification Vorlauftage", SettingsType.IsInt)]
        public IntSetting PrenotificationVorlauftage { get; set; }

        [Setting(421, "Bankabgabe Vorlauftage", SettingsType.IsInt)]
        public IntSetting Bankabgabe_Vorlauftage { get; set; }

        [Setting(422, "Kennzeichen, ob Sperrcheckboxen editierbar sind", SettingsType.IsBool)]
        public BoolSetting SperrcheckboxenEditierbar { get; set; }

        [Setting(423, "Kennzeichen, ob fehlende Prenotification zu Sperre führt", SettingsType.IsBool)]
        public BoolSetting FehlendePrenotificationSperre { get; set; }

        [Setting(424, "Kennzeichen, ob Ablauf der Abgabefrist zu Sperre führt", SettingsType.IsBool)]
        public BoolSetting AblaufDerAbgabefristSperre { get; set; }

        [Setting(425, "Kennzeichen, ob fehlendes oder ungueltiges Mandat zu Sperre führt", SettingsType.IsBool)]
        public BoolSetting FehlendesOderUngueltigesMandatSperre { get; set; }

        [Setting(426, "Ist SEPA-XML-Lastschriftverfahren aktiviert?", SettingsType.IsBool)]
        public BoolSetting SEPA_Aktiv { get; set; }

        [Setting(427, "Ist SEPA-XML-Lastschriftverfahren aktiviert?", SettingsType.IsString)]
        public StringSetting BuchungstageString { get; set; }

        /// <summary>
        /// Reused across reads: every get clears and refills this same list, so a list obtained
        /// earlier changes on the next read.
        /// </summary>
        private List<int> _buchungstage = new List<int>();

        public List<int> Buchungstage
        {
            get
            {
                _buchungstage.Clear();
                // BuchungstageString must be set by Load before this runs. Parts that do not parse
                // are skipped, so " 1, 15,x, 30" yields 1, 15 and 30, and an empty value yields an
                // empty list.
                if (!string.IsNullOrEmpty(BuchungstageString.Value))
                {
                    var buchungstage = BuchungstageString.Value.Split(',');
                    foreach (var buchungstag in buchungstage)
                    {
                        if (int.TryParse(buchungstag.Trim(), out var tag))
                        {
                            _buchungstage.Add(tag);
                        }
                    }
                }
                
                return _buchungstage;
            }
        }
    }
}

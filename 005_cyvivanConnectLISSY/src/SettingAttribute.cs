/*
 * Marks a settings property with the CONF2LOG config id it maps to, a description and its value
 * type. SettingsBase reads these attributes to load each property and to choose BoolSetting,
 * IntSetting or StringSetting.
 */
using System;
using cyvivan.Connect.LISSY.Settings;

namespace cyvivan.Connect.LISSY
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SettingAttribute : Attribute
    {
        public SettingAttribute(int configId, string description, SettingsType settingsType)
        {
            ConfigID = configId;
            Description = description;
            SettingsType = settingsType;
        }

        public int ConfigID { get; private set; }

        public string Description { get; private set; }

        public SettingsType SettingsType { get; private set; }
    }
}

/*
 * Wraps one CONF2LOG row as a typed setting. Value converts the row's VALUE string on each read
 * and converts back on each write, so changes land in the row that SettingsBase.Save later
 * persists. The bool, int and string subclasses supply the two conversions.
 */
using System;
using ServiceStack.OrmLite;

namespace cyvivan.Connect.LISSY.Settings
{
    public class Setting<T> : ISetting
    {
        public CONF2LOG ConfigEntry { get; private set; }

        private readonly Func<string, T> readValue;
        private readonly Func<T, string> saveValue;

        public Setting(CONF2LOG entry, Func<string, T> readValue, Func<T, string> saveValue)
        {
            ConfigEntry = entry;

            this.readValue = readValue;
            this.saveValue = saveValue;
        }
        
        /// <summary>
        /// Nothing is cached. A set only changes the in-memory row until SettingsBase.Save persists
        /// it.
        /// </summary>
        public T Value
        {
            get => readValue(ConfigEntry.VALUE);
            set => ConfigEntry.VALUE = saveValue(value);
        }

        public override string ToString()
        {
            // Falls back to the type name when there is no entry or its value is empty.
            return ConfigEntry != null && !string.IsNullOrEmpty(ConfigEntry.VALUE) ? ConfigEntry.VALUE : base.ToString();
        }
    }

    public class BoolSetting : Setting<bool>
    {
        /// <summary>
        /// Stores true as "J" and false as "N". Reading is left to ToBoolean.
        /// </summary>
        public BoolSetting(CONF2LOG entry)
            : base(entry,
                   x => x.ToBoolean(),
                   x => x ? "J" : "N")
        {
        }
    }

    public class IntSetting : Setting<int>
    {
        /// <summary>
        /// A null or empty value reads as 0. Any other non-numeric text makes int.Parse throw
        /// FormatException.
        /// </summary>
        public IntSetting(CONF2LOG entry)
            : base(entry,
                   x => string.IsNullOrEmpty(x) ? 0 : int.Parse(x),
                   x => x.ToString())
        {
        }
    }

    public class StringSetting : Setting<string>
    {
        public StringSetting(CONF2LOG entry)
            : base(entry, x => x, x => x)
        {
        }
    }
}

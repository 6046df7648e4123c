/*
 * Binds properties of a settings class to CONF2LOG rows by config id. The constructor finds every
 * property marked with SettingAttribute. Load queries the rows for that id range and gives each
 * property a BoolSetting, IntSetting or StringSetting around its row, and Save writes the rows
 * back. Values changed through a wrapper's Value go straight into its row, so the expected order
 * is Load, then edits, then Save.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using ServiceStack.OrmLite;

namespace cyvivan.Connect.LISSY.Settings
{
    public abstract class SettingsBase
    {
        /// <summary>
        /// Filled once per instance by the constructor, mapping each attributed property to its
        /// SettingAttribute. Load and Settings both walk this mapping.
        /// </summary>
        private readonly Dictionary<PropertyInfo, SettingAttribute> _settingPropertyMapping;
        /// <summary>
        /// Marks an omitted login or mask id. Load uses it to decide which filters go into the
        /// query, and it is also written into newly created rows.
        /// </summary>
        private const int Missing = -1;

        public IEnumerable<ISetting> Settings
        {
            // Reads the current property values on every enumeration. Properties that are still
            // null before Load are dropped by OfType.
            get { return _settingPropertyMapping.Select(setting => setting.Key.GetValue(this, null)).OfType<ISetting>(); }
        }

        public IEnumerable<CONF2LOG> Conf2LoGs
        {
            get { return Settings.Select(x => x.ConfigEntry); }
        }

        /// <summary>
        /// GetType returns the concrete subclass, so properties declared on derived classes such as
        /// SEPASettings are found.
        /// </summary>
        protected SettingsBase()
        {
            _settingPropertyMapping = new Dictionary<PropertyInfo, SettingAttribute>();
            foreach (var prop in this.GetType().GetProperties())
            {
                foreach (var attribute in prop.GetCustomAttributes(true))
                {
                    if (attribute is SettingAttribute settingAttr)
                        _settingPropertyMapping.Add(prop, settingAttr);
                }
            }
        }

        /// <summary>
        /// Reads every CONF2LOG row whose CONFID lies between the smallest and largest mapped id,
        /// optionally narrowed by login and mask. It then gives each mapped property a typed
        /// wrapper, either around the loaded row or around a new unsaved row.
        /// </summary>
        public void Load(IDbConnection conn, int logId = Missing, int mskId = Missing)
        {
    
            // For SEPASettings the range is 420 to 427. Rows inside the range that no property
            // maps are loaded but ignored. With no mapped property at all, Min throws
            // InvalidOperationException.
            var lowerID = _settingPropertyMapping.Values.Min(x => x.ConfigID);
            var upperID = _settingPropertyMapping.Values.Max(x => x.ConfigID);

            IList<CONF2LOG> loadedEntries = null;
            // Each of the four combinations of given and omitted ids has its own query, which adds
            // the LOGID and MSK filters only for ids actually passed.
            if (logId == Missing && mskId == Missing)
            {
                loadedEntries = conn.SqlList<CONF2LOG>("select * from CONF2LOG where CONFID between @lb and @ub", new { lb = lowerID, ub = upperID });
            }
            else if (logId != Missing && mskId == Missing)
            {
                loadedEntries = conn.SqlList<CONF2LOG>("select * from CONF2LOG where CONFID between @lb and @ub and LOGID=@log", new { lb = lowerID, ub = upperID, log = logId });
            }
            else if (logId == Missing && mskId != Missing)
            {
                loadedEntries = conn.SqlList<CONF2LOG>("select * from CONF2LOG where CONFID between @lb and @ub and MSK=@msk", new { lb = lowerID, ub = upperID, msk = mskId });
            }
            else
            {
                loadedEntries = conn.SqlList<CONF2LOG>("select * from CONF2LOG where CONFID between @lb and @ub and LOGID=@log and MSK=@msk", new { lb = lowerID, ub = upperID, log = logId , msk = mskId});
            }         

            var confList = new Dictionary<int, CONF2LOG>();
            foreach (var entry in loadedEntries.Where(x => x != null))
            {
                // A row with no CONFID is keyed as 0. When two rows share a CONFID, the later one
                // replaces the earlier.
                confList[entry.CONFID.HasValue ? entry.CONFID.Value : 0] = entry;
            }

            foreach (var setting in _settingPropertyMapping)
            {
                CONF2LOG cnf2 = null;
                // A missing row becomes a new CONF2LOG with the requested LOGID and MSK, which
                // stay -1 when omitted. The row exists only in memory until Save.
                if (!confList.ContainsKey(setting.Value.ConfigID))
                {
                    //add new config rows
                    cnf2 = new CONF2LOG
                    {
                        CONFID = setting.Value.ConfigID,
                        LOGID = logId,
                        MSK = mskId
                    };
                }
                else
                {
                    cnf2 = confList[setting.Value.ConfigID];
                }

                // The attribute's type picks the wrapper class; any type other than bool, int or
                // string throws.
                switch (setting.Value.SettingsType)
                {
                    case SettingsType.IsBool:
                        setting.Key.SetValue(this, new BoolSetting(cnf2), null);
                        break;
                    case SettingsType.IsInt:
                        setting.Key.SetValue(this, new IntSetting(cnf2), null);
                        break;
                    case SettingsType.IsString:
                        setting.Key.SetValue(this, new StringSetting(cnf2), null);
                        break;
                    default:
                        throw new NotSupportedException("Settingstype not supported!");
                }
            }
        }

        /// <summary>
        /// Passes each wrapped row, loaded or newly created, to OrmLite's Save. Load must have run
        /// first, otherwise Settings yields nothing and nothing is written.
        /// </summary>
        public void Save(IDbConnection conn)
        {
            foreach (var setting in this.Conf2LoGs)
            {
                conn.Save(setting);
            }
        }
    }
}

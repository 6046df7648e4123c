/*
 * Marker attribute for settings classes such as SEPASettings; it carries no data.
 */
using System;

namespace cyvivan.Connect.LISSY
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SettingsContainerAttribute: Attribute
    {
        public SettingsContainerAttribute()
        {
        }
    }
}

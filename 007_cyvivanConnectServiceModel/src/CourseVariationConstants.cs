/*
 * String keys and values paired by prefix: each KEY constant names a setting, and the ID constants
 * after it are that setting's allowed values.
 */
namespace cyvivan.Connect.ServiceModel
{
    public static class CourseVariationConstants
    {
        public const string ATT_MODE__KEY = "attendanceMode";
        public const string ATT_MODE__ID__ONLINE = "online";
        public const string ATT_MODE__ID__OFFLINE = "offline";

        public const string PC_MODE__KEY = "parentChildMode";
        public const string PC_MODE__ID__PARENT = "parent";
        public const string PC_MODE__ID__CHILD = "child";
    }
}

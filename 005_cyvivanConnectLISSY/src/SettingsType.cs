/*
 * Three value kinds (string, int and bool), implicitly numbered 0 to 2.
 */
namespace cyvivan.Connect.LISSY
{
    public enum SettingsType
    {
        IsString,
        IsInt,
        IsBool
    }
}

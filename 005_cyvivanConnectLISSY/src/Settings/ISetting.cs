/*
 * Contract for a setting that exposes its CONF2LOG entry and a string form.
 */
namespace cyvivan.Connect.LISSY.Settings
{
    public interface ISetting
    {
        CONF2LOG ConfigEntry { get; }

        string ToString();
    }
}

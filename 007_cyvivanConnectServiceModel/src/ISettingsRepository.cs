/*
 * Loads and saves Settings; Save hands back a Settings object rather than returning void.
 */
namespace cyvivan.Connect.ServiceModel
{
    public interface ISettingsRepository
    {
        Settings Load();
        Settings Save(Settings settings);
    }
}

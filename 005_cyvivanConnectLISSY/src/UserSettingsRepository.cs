/*
 * Uses UserSettingsRepositoryBase unchanged as the LISSY user-settings repository.
 */
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.LISSY
{
    public class UserSettingsRepository : UserSettingsRepositoryBase
    {
    }
}

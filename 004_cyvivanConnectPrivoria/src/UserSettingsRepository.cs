/*
 * Provides concrete repositories that inherit all their behaviour from base classes; only the
 * discount repository takes an IConfigurationManager and passes it to its base.
 */
namespace cyvivan.Connect.Privoria
{
  using cyvivan.Connect.Privoria.Entities;
  using cyvivan.Connect.ServiceInterface;
  using cyvivan.Connect.ServiceModel;

  public class UserSettingsRepository: UserSettingsRepositoryBase
  {
    public UserSettingsRepository()
    {
    }
  }

  public class PushSubscriptionsRepository : PushSubscriptionsRepositoryBase
  {
    public PushSubscriptionsRepository()
    {
    }
  }

  public class ChatRepository : ChatRepositoryBase
  {
    public ChatRepository()
    {
    }
  }

  public class DiscountDetailsRepository : DiscountDetailsRepositoryBase
  {
    public DiscountDetailsRepository(IConfigurationManager configurationManager) : 
      base(configurationManager)
    {
    }
  }
}

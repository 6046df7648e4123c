using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.LISSY
{
    /// <summary>The push subscriptions (ITEM_PUSH_SUBSCRIPTIONS) as the base keeps them; LISSY adds nothing.</summary>
    public class PushSubscriptionsRepository : PushSubscriptionsRepositoryBase
    {
    }
}

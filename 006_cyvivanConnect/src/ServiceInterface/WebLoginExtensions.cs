using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public static class WebLoginExtensions
    {
        /// <summary>The login (null stays null); an inactive login is refused.</summary>
        public static WebLogin AssertActive(this WebLogin login)
        {
            if (login != null && login.Inactive)
                throw new UnauthorizedException(Localization.UserAccount.AccountInactive);
            return login;
        }
    }
}

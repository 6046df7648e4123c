namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>Options for the SetAccount method.</summary>
    /// <seealso cref="UserAuthAccountAdapter.SetAccount(System.Data.IDbConnection, cyvivan.Connect.ServiceModel.UserAuth, cyvivan.Connect.ServiceInterface.SetAccountOptions)"/>
    public class SetAccountOptions
    {
        /// <summary>
        /// If set it checks whether logged in user has the supplied role (e.g. "Customer")
        /// </summary>
        public string RequiredLogin { get; set; }

        /// <summary>Specifies whether it is allowed to delete discount details.</summary>
        public bool AllowDeleteOfDiscountDetails { get; set; }
        /// <summary>Specifies whether it is allowed to delete the date of birth.</summary>
        public bool AllowDeleteOfDateOfBirth { get; set; }
    }
}

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// A row of the SQL template UserAccount/AdditionalDiscounts: a discount (name or id) that a person is entitled to.
    /// </summary>
    public class UserDiscount
    {
        public string DiscountId { get; set; }
    }
}

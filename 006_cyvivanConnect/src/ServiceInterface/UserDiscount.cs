namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// A row of the SQL template UserAccount/AdditionalDiscounts: a further discount (id or name
    /// for IDiscountDetailsRepository.TryGetDiscountByNameOrId) a person may use.
    /// </summary>
    public class UserDiscount
    {
        public string DiscountId { get; set; }
    }
}

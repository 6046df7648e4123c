/*
 * Gives an object a postal address as six settable string parts, from street to country.
 */
namespace cyvivan.Connect.ServiceModel;

public interface IHasAdress
{
    string Street { get; set; }
    string StreetNumber { get; set; }
    string PostalCode { get; set; }
    string City { get; set; }
    string State { get; set; }
    string Country { get; set; }
}

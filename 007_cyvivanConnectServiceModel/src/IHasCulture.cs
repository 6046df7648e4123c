/*
 * Gives an object a settable culture name, held as a plain string.
 */
namespace cyvivan.Connect.ServiceModel;

public interface IHasCulture
{
    string Culture { get; set; }
}

/*
 * Generic id contract whose Id has any type T and is settable.
 */
namespace cyvivan.Connect.ServiceModel;

public interface IHasId2<T>
{
    T Id { get; set; }
}

/*
 * Generic clone contract returning a typed T, unlike the object-returning System.ICloneable.
 */
namespace cyvivan.Connect.ServiceModel
{
    public interface ICloneable<T>
    {
        T Clone();
    }
}

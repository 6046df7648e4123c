/*
 * Declares KASSENZ as a class with no properties.
 */
namespace cyvivan.Connect.Privoria.Entities
{
    public class KASSENZ
    {
    }
}

/*
 * Declares no members, so every column OrmLite maps for this type comes from ANW.
 */
namespace cyvivan.Connect.Privoria.Entities
{
    public class ANW_PROTOCOL : ANW
    { }
}

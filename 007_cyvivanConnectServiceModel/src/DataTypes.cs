/*
 * Plain string constants for ApiMember.DataType; "bool" and "boolean" are separate values, so a
 * check against one misses the other.
 */
namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Type names for ApiMember.DataType.
    /// </summary>
    public static class DataTypes
    {
        public const string String = "string";
        public const string Int = "int";
        public const string Bool = "bool";
        public const string Boolean = "boolean";
    }
}

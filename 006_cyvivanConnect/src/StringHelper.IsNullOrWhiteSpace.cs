/*
 * Lets string.IsNullOrWhiteSpace be called in extension form, which also works on a null
 * reference.
 */
namespace cyvivan.Connect
{
    public static partial class StringHelper
    {
        public static bool IsNullOrWhiteSpace(this string input)
        {
            return string.IsNullOrWhiteSpace(input);
        }
    }
}

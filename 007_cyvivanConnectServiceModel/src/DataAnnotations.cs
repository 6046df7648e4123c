/*
 * Validation attributes: SizeAttribute holds min and max bounds, and the other two derive from
 * ServiceStack's RequiredAttribute.
 */
using ServiceStack.DataAnnotations;
using System;

namespace cyvivan.Connect.ServiceModel
{
    public class SizeAttribute : Attribute
    {
        public int min { get; set; }
        public int max { get; set; }
    }

    public class NotNullAttribute : RequiredAttribute
    {
    }

    public class JsonPropertyAttribute : RequiredAttribute
    {
        public string value { get; set; }
    }
}

// Stand-in for a ReSharper code annotation that the JetBrains.Annotations package does not hold;
// it only marks parameters and has no effect at run time.
using System;

namespace JetBrains.Annotations
{
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class AspMvcValueAttribute : Attribute
    {
    }
}

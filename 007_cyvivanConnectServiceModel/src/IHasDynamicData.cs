/*
 * Attaches a settable dictionary of loosely typed values keyed by string.
 */
using System.Collections.Generic;
namespace cyvivan.Connect.ServiceModel
{
    public interface IHasDynamicData
    {
        IDictionary<string, object> DynamicDataTransient { get; set; }
    }
}

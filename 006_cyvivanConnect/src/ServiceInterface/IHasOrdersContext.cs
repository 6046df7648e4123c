/*
 * Declares a mail context that holds a settable list of InternalOrder values.
 */
using System.Collections.Generic;
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IHasOrdersContext : IMailContext
    {
        List<InternalOrder> Orders { get; set; }
    }
}

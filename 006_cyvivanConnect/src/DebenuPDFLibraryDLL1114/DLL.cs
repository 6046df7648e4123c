/*
 * Collects instance IDs into a list held by this DLL object.
 */
using System.Collections.Generic;

namespace DebenuPDFLibraryDLL1114
{
    internal partial class DLL
    {
        List<int> shutDownList;
        public void RegisterForShutdown(int instanceID)
        {
            // Duplicates are kept: registering the same ID twice stores it twice.
            shutDownList.Add(instanceID);
        }
    }
}

/*
 * Collects instance IDs that callers register for shutdown, in call order.
 */
using System.Collections.Generic;

namespace DebenuPDFLibraryDLL1311
{
    internal partial class DLL
    {

        private List<int> shutDownList;

        public void RegisterForShutdown(int instanceID)
        {
            // Duplicates are not filtered, so re-registering an ID adds it again.
            shutDownList.Add(instanceID);
        }

    }
}

/*
 * Collects integer instance IDs in a list, appending one for each RegisterForShutdown call.
 */
namespace DebenuPDFLibraryDLL1614
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.ConstrainedExecution;
    using System.Security;
    using System.Security.Cryptography;

    internal partial class DLL
    {
        /// <summary>
        /// Keeps IDs in registration order and keeps duplicates.
        /// </summary>
        private List<int> shutDownList;

        public void RegisterForShutdown(int instanceID)
        {
            // Registering the same ID twice adds it twice.
            shutDownList.Add(instanceID);
        }
    }
}

/*
 * Collects backend status for one operation: a StatusManager, a validation status, change
 * protocols and validation errors, which are also exposed as AllErrors.
 */
using ServiceStack;
using System;
using System.Collections.Generic;

namespace cyvivan.Connect.ServiceModel
{
    // Contains information about the current status at the backend
    public class StatusContainer : IHasStatus, IHasErrors
    {
        public StatusManager StatusManager { get; private set; }
        public ValidationStatus ValidationStatus { get; set; }
        public List<OrderProtocol> Protocols { get; set; }
        public List<ResponseError> ValidationErrors { get; set; }
        /// <summary>
        /// A supplied manager is stored by reference. With null, a new StatusManager is created.
        /// </summary>
        public StatusContainer(StatusManager statusManager = null)
        {
            if (statusManager != null)
            {
                StatusManager = statusManager;
                return;
            }
            StatusManager = new StatusManager();
        }
        /// <summary>
        /// Returns null for a null or empty list. Otherwise it returns the heading plus one line
        /// per protocol description, so two protocols give three lines.
        /// </summary>
        public string SerializeProtocols()
        {
            if (Protocols.IsNullOrEmpty())
            {
                return null;
            }
            var protocol = "Geänderte Daten:";
            Protocols.ForEach(p => { protocol += Environment.NewLine + p.Description;  });
            return protocol;
        }
        public IEnumerable<ResponseError> AllErrors => ValidationErrors;
        public IHasStatus MainModule => null;
    }
}

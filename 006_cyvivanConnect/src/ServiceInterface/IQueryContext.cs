using System;
using System.Collections.Generic;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Maintains the state of a single data query
    /// </summary>
    public interface IQueryContext : IDisposable
    {
        /// <summary>
        /// Gets the <see cref="IOrmLiteDbContext"/> instance associated with the query
        /// </summary>
        IOrmLiteDbContext DbContext { get; }

        /// <summary>
        /// Gets the <see cref="ISqlTemplateRepository"/> instance associated with the query
        /// </summary>
        ISqlTemplateRepository SqlTemplates { get; }

        /// <summary>
        /// Gets a dictionary containing all variables in current query context
        /// </summary>
        Dictionary<string, object> Variables { get; }

        /// <summary>
        /// Gets a dictionary containing all parameters in current query context
        /// </summary>
        Dictionary<string, object> Parameters { get; }

        /// <summary>
        /// Commits all open database transactions if this query is not part 
        /// of a larger transaction scope. Otherwise this method has no effect and actual
        /// commit operation is handled by the <see cref="IOrmLiteDbContext"/> instance.
        /// </summary>
        void Commit();
    }
}

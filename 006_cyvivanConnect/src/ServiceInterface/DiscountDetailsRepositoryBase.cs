/*
 * Keeps an in-memory copy of the discount rows and reloads it from the database once it is older
 * than the configured cache expiry. Both read methods first call EnsureDiscountsLoaded and then
 * read the list under _syncLock. They hand out a copied list or a cloned entry, so callers never
 * hold the cached objects. Clear forces the next read to reload.
 */
using System;
using System.Collections.Generic;
using ServiceStack.Logging;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public abstract class DiscountDetailsRepositoryBase : IDiscountDetailsRepository
    {
        protected readonly IConfigurationManager _configurationManager;

        public DiscountDetailsRepositoryBase(IConfigurationManager configurationManager)
        {
            _configurationManager = configurationManager;
        }
        private readonly List<DiscountDetails> _discounts = new List<DiscountDetails>();
        private readonly object _syncLock = new object();
        private static readonly ILog s_log = LogManager.GetLogger(typeof(DiscountDetailsRepositoryBase));
        /// <summary>
        /// MinValue means the list has never been loaded, so the first read always triggers a load.
        /// </summary>
        private DateTime _lastLoaded = DateTime.MinValue;

        public IEnumerable<DiscountDetails> GetAllDiscounts(IOrmLiteDbContext dbContext)
        {
            EnsureDiscountsLoaded(dbContext);
            // Returns a copy, so a reload cannot change the list while the caller reads it.
            lock (_syncLock)
            {
                return new List<DiscountDetails>(_discounts);
            }
        }

        public bool TryGetDiscountByNameOrId(IOrmLiteDbContext dbContext, string nameOrId, out DiscountDetails discountDetails)
        {
            // A null or blank key returns false before the cache is loaded.
            if (string.IsNullOrWhiteSpace(nameOrId))
            {
                discountDetails = null;
                return false;
            }

            EnsureDiscountsLoaded(dbContext);
            lock (_syncLock)
            {
                // The first entry in load order whose Id or Justification equals the key wins, and
                // both comparisons are case-sensitive.
                if (_discounts.TryGetFirstOrDefault(x => x.Id == nameOrId || x.Justification == nameOrId, out discountDetails))
                {
                    discountDetails = discountDetails.Clone();
                    return true;
                }
            }
            return false;
        }

        private void EnsureDiscountsLoaded(IOrmLiteDbContext dbContext)
        {
            // Example: with a 10-minute expiry, a list loaded 11 minutes ago is older than now
            // minus 10 minutes and is replaced, while one loaded 9 minutes ago is kept.
            if (_lastLoaded < DateTime.Now.Subtract(_configurationManager.Settings.GlobalOptions.GetCacheExpiryMin()))
            {
                lock (_syncLock)
                {
                    // Clearing and refilling happen inside the lock, so readers that take the same
                    // lock see the whole old list or the whole new one.
                    _discounts.Clear();
                    _discounts.AddRange(LoadDiscountDetails(dbContext));
                    _lastLoaded = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Loads the set of discounts; may be overridden in a derived class.
        /// </summary>
        protected virtual IEnumerable<DiscountDetails> LoadDiscountDetails(IOrmLiteDbContext dbContext)
        {
            var dbDiscountDetailsSql = _configurationManager.SqlTemplates.GetQuery("Config", statementName: "DiscountDetails");
            // The statement text is run through the Variables template set before it is executed
            // as raw SQL.
            var dbDiscountDetailsSqlExp = _configurationManager.SqlTemplates.GetVariables("Variables").Eval(dbDiscountDetailsSql.Statement);
            s_log.DebugFormat("LoadDiscountDetails: {0}", dbDiscountDetailsSqlExp);

            return dbContext.Connection.Select<DiscountDetails>(dbDiscountDetailsSqlExp);
        }

        /// <summary>
        /// Clears the internal memory cache.
        /// </summary>
        public void Clear()
        {
            lock (_syncLock)
            {
                _discounts.Clear();
                // Resetting the timestamp makes the next read reload even though the expiry has
                // not passed.
                _lastLoaded = DateTime.MinValue;
            }
        }
    }
}

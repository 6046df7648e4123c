/*
 * Caches tenant mappings read through a configured SQL template and finds them by client id or
 * tenant key, both compared ignoring case. Every read calls EnsureItemsLoaded, which refills the
 * one shared list in place once the cache expiry from the global options has passed. Because the
 * list itself is changed, every access to it holds _syncLock, and callers only receive copies:
 * GetAll gets a new list, and each lookup gets a Clone of the match.
 */
using System.Linq;
using ServiceStack;
using ServiceStack.Data;
using ServiceStack.Logging;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface.Configuration.Tenancy;

public class TenantMappingRepository : ITenantMappingRepository
{
	protected readonly IConfigurationManager _configurationManager;

	private static readonly ILog s_log = LogManager.GetLogger(typeof(TenantMappingRepository));

	private readonly List<TenantMapping> _items = new();
	private readonly object _syncLock = new();
	private DateTime _lastLoaded = DateTime.MinValue;

	public TenantMappingRepository(IConfigurationManager configurationManager)
	{
		_configurationManager = configurationManager;
	}

	public IEnumerable<TenantMapping> GetAll(IOrmLiteDbContext dbContext)
	{
		EnsureItemsLoaded(dbContext);

		// Returns a snapshot of the cached list, so a reload does not affect the caller's enumeration.
		lock (_syncLock)
		{
			return _items.ToList();
		}
	}

	public bool TryGetById(IOrmLiteDbContext dbContext, string clientId, out TenantMapping result)
	{
		if (string.IsNullOrWhiteSpace(clientId))
		{
			result = null;
			return false;
		}

		EnsureItemsLoaded(dbContext);
		bool found;
		lock (_syncLock)
		{
			// With duplicate client ids the first loaded mapping wins; the Clone below keeps
			// callers from changing the cached object.
			found = _items.TryGetFirstOrDefault(x => clientId.Equals(x.ClientId, StringComparison.OrdinalIgnoreCase), out result);
		}

		if (found)
		{
			result = result.Clone();
			return true;
		}

		return false;
	}

	public bool TryGetByTenantKey(IOrmLiteDbContext dbContext, string tenantKey, out TenantMapping tenantMapping)
	{
		if (string.IsNullOrWhiteSpace(tenantKey))
		{
			tenantMapping = null;
			return false;
		}

		EnsureItemsLoaded(dbContext);

		bool found;
		lock (_syncLock)
		{
			found = _items.TryGetFirstOrDefault(x => tenantKey.Equals(x.TenantKey, StringComparison.OrdinalIgnoreCase), out tenantMapping);
		}

		if (found)
		{
			tenantMapping = tenantMapping.Clone();
			return true;
		}

		return false;
	}

	public void Clear()
	{
		lock (_syncLock)
		{
			_items.Clear();
			_lastLoaded = DateTime.MinValue;
		}
	}

	protected virtual IEnumerable<TenantMapping> LoadItems(IOrmLiteDbContext dbContext)
	{
		var cmd = _configurationManager.SqlTemplates.GetQuery("Config", "TenantMappings", SqlCommandType.Query);
		var statement = _configurationManager.SqlTemplates.GetVariables("Variables").Eval(cmd.Statement);
		// An empty statement after variable evaluation means nothing is configured, and the cache
		// stays empty until the next expiry.
		if (string.IsNullOrWhiteSpace(statement))
		{
			s_log.Debug("No tenant mapping configured.");
			return Enumerable.Empty<TenantMapping>();
		}

		s_log.DebugFormat("Loading items: {0}", statement);

		var result = dbContext.Connection.Select<TenantMapping>(statement);
		result?.ForEach(t => OnLoad(t));

		return result;
	}

	private void EnsureItemsLoaded(IOrmLiteDbContext dbContext)
	{
		try
		{
			if (_lastLoaded < DateTime.Now.Subtract(_configurationManager.Settings.GlobalOptions.GetCacheExpiryMin()))
			{
				// If LoadItems throws after Clear, the list stays empty and _lastLoaded keeps its
				// old value, so the error is only logged and the next call tries again.
				lock (_syncLock)
				{
					_items.Clear();
					_items.AddRange(LoadItems(dbContext));
					_lastLoaded = DateTime.Now;
				}
			}
		}
		catch (Exception e)
		{
			s_log.Error("An error occured during loading of tenantmappings.", e);
		}
	}

	/// <summary>
	/// Runs on each loaded row: ParseStreet always, and ParseCity only when the target system is
	/// Xaver.
	/// </summary>
	private void OnLoad(TenantMapping tenantMapping)
	{
		tenantMapping.ParseStreet();

		if (_configurationManager.Settings.TargetSystemOptions.TargetType == TargetSystemEnum.Xaver)
		{
			tenantMapping.ParseCity();
		}
	}
}

/*
 * Caches tax rates read through a configured SQL template and answers lookups by id for a given
 * date. Each public read first calls EnsureItemsLoaded, which reloads the whole list once the
 * cache expiry from the global options has passed, and Clear forces a reload on the next read. The
 * list is never changed in place: a reload or Clear swaps in a new list, so a caller keeps
 * enumerating the list it received.
 */
using System.Linq;
using ServiceStack;
using ServiceStack.Data;
using ServiceStack.Logging;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface.Configuration.Taxes;

public class TaxRateRepository : ITaxRateRepository
{
	protected readonly IConfigurationManager _configurationManager;

	private static readonly ILog s_log = LogManager.GetLogger(typeof(TaxRateRepository));

	private readonly cyvivanConnectState _state;
	/// <summary>
	/// volatile, so a swapped-in list reference is seen by other threads that read it without
	/// taking the lock.
	/// </summary>
	private volatile List<TaxRate> _items = new();
	private readonly object _syncLock = new();
	private DateTime _lastLoaded = DateTime.MinValue;

	public TaxRateRepository(IConfigurationManager configurationManager, cyvivanConnectState state)
	{
		_configurationManager = configurationManager;
		_state = state;
	}

	public IEnumerable<TaxRate> GetAll(IOrmLiteDbContext dbContext)
	{
		EnsureItemsLoaded(dbContext);
		return _items;
	}

	public bool TryGetById(IOrmLiteDbContext dbContext, string taxId, DateTime evalDate, out TaxRate result)
	{
		if (string.IsNullOrWhiteSpace(taxId))
		{
			result = null;
			return false;
		}

		EnsureItemsLoaded(dbContext);
		// Ids compare ignoring case; with duplicate ids the first entry valid at evalDate wins, so
		// an expired rate is passed over for a later one.
		if (_items.TryGetFirstOrDefault(def => taxId.Equals(def.TaxRateId, StringComparison.OrdinalIgnoreCase) && IsExpired(def, evalDate) == false, out result))
		{
			return true;
		}

		return false;
	}

	public void Clear()
	{
		lock (_syncLock)
		{
			_items = new List<TaxRate>();
			_lastLoaded = DateTime.MinValue;
		}
	}

	protected virtual IEnumerable<TaxRate> LoadItems(IOrmLiteDbContext dbContext)
	{
		var cmd = _configurationManager.SqlTemplates.GetQuery("Config", "TaxRates", SqlCommandType.Query);

		if (cmd.IsCustom == false)
		{
			// TaxRate-Tabelle ist nur in LISSY v21+ vorhanden
			if (_configurationManager.Settings.TargetSystemOptions.TargetType == TargetSystemEnum.LISSY && dbContext.State.IsLissyV21() == false)
			{
				s_log.Warn("LISSY-Version v21+ required. Older versions do not support tax rates.");
				return Enumerable.Empty<TaxRate>();
			}
		}

		var statement = _configurationManager.SqlTemplates.GetVariables("Variables").Eval(cmd.Statement);
		if (string.IsNullOrWhiteSpace(statement))
		{
			s_log.Debug("No tax definitions configured.");
			return Enumerable.Empty<TaxRate>();
		}

		s_log.DebugFormat("Loading tax definitions: {0}", statement);

		var result = dbContext.Connection.Select<TaxRate>(statement);
		result?.ForEach(t => OnLoad(t));

		return result;
	}

	/// <summary>
	/// A rate counts as expired when evalAt lies before its ValidFrom or after its ValidTo; a bound
	/// for which HasRealValue is false is ignored.
	/// </summary>
	private bool IsExpired(TaxRate def, DateTime evalAt)
	{
		if (def is null)
		{
			return false;
		}

		if (def.ValidFrom.HasRealValue() && def.ValidFrom > evalAt)
		{
			return true;
		}

		if (def.ValidTo.HasRealValue() && def.ValidTo < evalAt)
		{
			return true;
		}

		return false;
	}

	private void EnsureItemsLoaded(IOrmLiteDbContext dbContext)
	{
		// This check runs outside the lock, so two callers that see an expired cache at once may
		// both reload.
		if (_lastLoaded < DateTime.Now.Subtract(_configurationManager.Settings.GlobalOptions.GetCacheExpiryMin()))
		{
			lock (_syncLock)
			{
				_items = new List<TaxRate>(LoadItems(dbContext));
				_lastLoaded = DateTime.Now;
			}
		}
	}

	private void OnLoad(TaxRate def)
	{
	}
}

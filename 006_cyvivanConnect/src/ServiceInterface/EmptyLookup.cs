using System.Linq;

namespace cyvivan.Connect.ServiceInterface
{
	/// <summary>
	/// A lookup without any group, as a start value for lookups that are filled only on demand.
	/// </summary>
	public static class EmptyLookup<TKey, TElement>
	{
		public static readonly ILookup<TKey, TElement> Instance = Enumerable.Empty<TElement>().ToLookup(x => default(TKey));
	}
}

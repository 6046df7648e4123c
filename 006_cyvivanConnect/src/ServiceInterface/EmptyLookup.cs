using System.Linq;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>A lookup without groups, to start from before a query fills one.</summary>
    public static class EmptyLookup<TKey, TElement>
    {
        public static readonly ILookup<TKey, TElement> Instance = new TElement[0].ToLookup(x => default(TKey));
    }
}

// Stand-in for the Windows Update Agent COM session (WUApiLib.UpdateSession), absent off Windows.
// There is no Windows Update here: a search finds no pending update.
using System.Collections;
using System.Collections.Generic;

namespace WUApiLib
{
    public class UpdateSession
    {
        public IUpdateSearcher CreateUpdateSearcher() => new UpdateSearcher();

        private sealed class UpdateSearcher : IUpdateSearcher
        {
            public bool Online { get; set; }
            public ISearchResult Search(string criteria) => new SearchResult();
        }

        private sealed class SearchResult : ISearchResult
        {
            public UpdateCollection Updates { get; } = new UpdateCollection();
        }
    }

    /// <summary>The updates a search found.</summary>
    public class UpdateCollection : IEnumerable
    {
        private readonly List<object> items = new List<object>();
        public int Count => items.Count;
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}

using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DalviTec.Helpers
{
    /// <summary>
    /// One group of a grouped ListView: the items, with the Key its header binds to.
    /// </summary>
    public class Grouping<TKey, T> : ObservableCollection<T>
    {
        public TKey Key { get; private set; }

        public Grouping(TKey key, IEnumerable<T> items) : base(items)
        {
            Key = key;
        }
    }
}

/*
 * Observable collection carrying a Key; constructor items go straight into the inner Items list,
 * so no change events fire then.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DorveNo.Common.Classes
{
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public K Key { get; private set; }

        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;
            foreach (var item in items)
                Items.Add(item);
        }
    }
}

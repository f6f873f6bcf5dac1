// Stand-in for Utilizr.Collections.BlockingCollection<T> of the outside library Utilizr: a bounded
// blocking queue that hands on to System.Collections.Concurrent.
using System.Collections.Concurrent;

namespace Utilizr.Collections
{
    public class BlockingCollection<T>
    {
        private readonly System.Collections.Concurrent.BlockingCollection<T> items;

        public BlockingCollection(int boundedCapacity)
        {
            items = new System.Collections.Concurrent.BlockingCollection<T>(new ConcurrentQueue<T>(), boundedCapacity);
        }

        public int Count
        {
            get { return items.Count; }
        }

        public void Add(T item)
        {
            items.Add(item);
        }

        public T Take()
        {
            return items.Take();
        }

        public bool TryTake(out T item)
        {
            return items.TryTake(out item);
        }
    }
}

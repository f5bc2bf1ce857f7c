using System;
using System.Collections.Generic;

namespace BIMConnect.Utils
{
    /// <summary>
    /// A queue giving its items back lowest priority first; items of equal priority come back in the order they
    /// were put in. Dequeue on an empty queue gives the item type's default.
    /// </summary>
    public class PriorityQueue<TPriority, TItem> where TPriority : IComparable<TPriority>
    {
        private readonly SortedDictionary<TPriority, Queue<TItem>> _items = new SortedDictionary<TPriority, Queue<TItem>>();

        public bool HasItems => _items.Count > 0;

        public void Enqueue(TItem item, IPriorityEvaluator<TPriority, TItem> evaluator)
        {
            TPriority priority = evaluator.GetPriority(item);
            if (!_items.TryGetValue(priority, out Queue<TItem> queue))
            {
                queue = new Queue<TItem>();
                _items.Add(priority, queue);
            }
            queue.Enqueue(item);
        }

        public TItem Dequeue()
        {
            foreach (KeyValuePair<TPriority, Queue<TItem>> entry in _items)
            {
                TItem item = entry.Value.Dequeue();
                if (entry.Value.Count == 0)
                    _items.Remove(entry.Key);
                return item;
            }
            return default(TItem);
        }
    }
}

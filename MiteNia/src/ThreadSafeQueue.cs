using System.Collections.Generic;

namespace MiteNia
{
    /// <summary>
    /// A FIFO queue that several threads may fill and drain at once.
    /// </summary>
    public class ThreadSafeQueue<T>
    {
        private readonly Queue<T> _queue = new Queue<T>();

        public int Count { get { lock (_queue) return _queue.Count; } }

        public void Enqueue(T item)
        {
            lock (_queue) _queue.Enqueue(item);
        }

        public T Dequeue()
        {
            lock (_queue) return _queue.Dequeue();
        }
    }
}

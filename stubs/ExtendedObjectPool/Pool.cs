// Stands in for Pool<T> of the third-party ExtendedObjectPool library: a thread-safe pool that
// hands out freed objects again and makes a new one only when none is free.
using System.Collections.Generic;

namespace ExtendedObjectPool
{
    /// <summary>
    /// Keeps freed objects for reuse. An object comes back as it was freed; the pool does not
    /// reset it.
    /// </summary>
    public class Pool<T> where T : new()
    {
        private readonly Stack<T> freeItems = new Stack<T>();

        /// <summary>
        /// Returns a freed object, or a new one when none is free.
        /// </summary>
        public T Get()
        {
            lock (freeItems)
            {
                if (freeItems.Count > 0)
                {
                    return freeItems.Pop();
                }
            }
            return new T();
        }

        /// <summary>
        /// Gives an object back for a later Get.
        /// </summary>
        public void Free(T item)
        {
            lock (freeItems)
            {
                freeItems.Push(item);
            }
        }
    }
}

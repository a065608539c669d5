/*
 * Recycles instances of T through a fixed-size stack, so callers can reuse objects instead of
 * allocating new ones. Pool and Return both lock on the backing array, so one pool can be shared
 * across threads.
 */
namespace RenriNor.MassFrontier.MSSpectra.Generic
{
    sealed class MemoryPool<T> where T : class, new()
    {
        #region VAR FIELDS

        public const int DefaultCapacity = 65536;
        private int maxCapacity;

        private int poolPos;

        private T[] pool;

        #endregion
        
        #region CONSTRUCTORS

        public MemoryPool(int capacity)
        {
            this.maxCapacity = capacity;
            this.pool = new T[MaxCapacity];
            this.poolPos = 0;
        }

        public MemoryPool()
            : this(DefaultCapacity)
        {
        }


        #endregion

        public T Pool()
        {
            lock (pool)
            {
                // When the stack is empty, Pool creates a fresh T. Otherwise objects come back
                // last-returned, first-out.
                if (poolPos == 0)
                {
                    return new T();
                }
                return pool[--poolPos];
            }
        }

        public void Return(T obj)
        {
            lock (pool)
            {
                // Once MaxCapacity objects are held, further returns are not stored.
                if (poolPos >= MaxCapacity)
                {
                    obj = null;

                    return;
                }
                pool[poolPos++] = obj;
            }
        }

        public int MaxCapacity
        {
            get
            {
                return maxCapacity;
            }
        }
    }
}

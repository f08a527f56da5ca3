// Stand-in for the ESBasic library: a small working replacement written from its callers.
using System.Collections.Generic;

namespace ESBasic.Collections
{
    /// <summary>
    /// Kept sorted, with no duplicates. Thread-safe.
    /// </summary>
    public class SortedArray<T>
    {
        private List<T> list = new List<T>();

        public SortedArray()
        {
        }

        public SortedArray(IEnumerable<T> collection)
        {
            this.Add(collection);
        }

        public void Add(T t)
        {
            lock (this.list)
            {
                int index = this.list.BinarySearch(t);
                if (index < 0)
                {
                    this.list.Insert(~index, t);
                }
            }
        }

        public void Add(IEnumerable<T> collection)
        {
            foreach (T t in collection)
            {
                this.Add(t);
            }
        }

        public void Remove(T t)
        {
            lock (this.list)
            {
                int index = this.list.BinarySearch(t);
                if (index >= 0)
                {
                    this.list.RemoveAt(index);
                }
            }
        }

        public bool Contains(T t)
        {
            lock (this.list)
            {
                return this.list.BinarySearch(t) >= 0;
            }
        }

        /// <summary>
        /// A copy, so later changes to the array do not show in it.
        /// </summary>
        public List<T> GetAll()
        {
            lock (this.list)
            {
                return new List<T>(this.list);
            }
        }
    }
}

// Stand-in for the ESBasic library: a small working replacement written from its callers.
using System.Collections.Generic;

namespace ESBasic.ObjectManagement.Managers
{
    /// <summary>
    /// Thread-safe. Add replaces an object kept under the same key.
    /// </summary>
    public class ObjectManager<TKey, TVal> where TVal : class
    {
        private Dictionary<TKey, TVal> dic = new Dictionary<TKey, TVal>();

        public void Add(TKey key, TVal val)
        {
            lock (this.dic)
            {
                this.dic[key] = val;
            }
        }

        public void Remove(TKey key)
        {
            lock (this.dic)
            {
                this.dic.Remove(key);
            }
        }

        /// <summary>
        /// Null when nothing is kept under the key.
        /// </summary>
        public TVal Get(TKey key)
        {
            lock (this.dic)
            {
                TVal val;
                return this.dic.TryGetValue(key, out val) ? val : null;
            }
        }

        public List<TVal> GetAll()
        {
            lock (this.dic)
            {
                return new List<TVal>(this.dic.Values);
            }
        }
    }
}

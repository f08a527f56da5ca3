/*
 * Appends an underscore and an atomically incremented counter to a prefix, so "file" gives
 * "file_1", then "file_2".
 */
using System;

namespace IdGeneration
{
    /// <summary>
    /// 线程安全
    /// </summary>
    internal static class UniqueIdGenerator
    {
        private static Random random = new Random();
        private static int counter = 0;
        public static string CreateId(string s)
        {
            int id = System.Threading.Interlocked.Increment(ref counter);
            return s + "_" + id.ToString();
        }
    }
}

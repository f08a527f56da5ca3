// Stand-in for the ESBasic library: a small working replacement written from its callers.
using System.Reflection;

namespace ESBasic.Helpers
{
    public static class ReflectionHelper
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static object GetFieldValue(object obj, string fieldName)
        {
            return obj.GetType().GetField(fieldName, Flags).GetValue(obj);
        }

        public static void SetFieldValue(object obj, string fieldName, object val)
        {
            obj.GetType().GetField(fieldName, Flags).SetValue(obj, val);
        }
    }
}

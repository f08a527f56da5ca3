/*
 * Holds an array of reflected fields that callers store and read back as the same array reference,
 * with no copying or checks.
 */
namespace App.Reflection
{
    using System.Reflection;

    internal sealed class SerializableFieldSet
    {
        private FieldInfo[] fieldInfos;

        /// <summary>
        /// Leaves the array null, so GetFieldInfos returns null until SetFieldInfos is called.
        /// </summary>
        public SerializableFieldSet()
        {
        }

        public SerializableFieldSet(FieldInfo[] ary)
        {
            this.fieldInfos = ary;
        }

        public FieldInfo[] GetFieldInfos()
        {
            return this.fieldInfos;
        }

        public void SetFieldInfos(FieldInfo[] value)
        {
            this.fieldInfos = value;
        }
    }
}

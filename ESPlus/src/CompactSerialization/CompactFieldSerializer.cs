/*
 * Serializes complex objects by reflecting over their instance fields and deserializes them back
 * in the same order. Each non-null object is written as an int byte length followed by its fields,
 * each field encoded through the base serializer; a null object is written as the length -1 alone.
 * Both directions take the field list from GetFieldSet, which builds a name-sorted list once per
 * type and caches it under a lock, so the reader and writer agree on field order.
 */
namespace CompactSerialization
{
    using ESBasic;
    using ESBasic.Helpers;
    using ESPlus.Serialization;
    using App.Reflection;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    
    internal class CompactFieldSerializer : BaseCompactSerializer
    {
        /// <summary>
        /// Per-type field lists, built lazily and read or written only inside the lock in
        /// GetFieldSet.
        /// </summary>
        private Dictionary<Type, SerializableFieldSet> fieldSetCache = new Dictionary<Type, SerializableFieldSet>();
        /// <summary>
        /// Shared instance returned by GetInstance, so every caller shares one field-set cache.
        /// </summary>
        private static ICompactSerializer instance = new CompactFieldSerializer();
        
        public static ICompactSerializer GetInstance()
        {
            return instance;
        }

        protected override void DoSerializeComplicatedType(Type type, object obj, MemoryStream output)
        {
            if (obj == null)
            {
                // Length -1 is the null marker; DoDeserializeComplicatedType returns null for any
                // length that is not above -1.
                byte[] nullMarker = ByteConverter.ToBytes<int>(-1);
                output.Write(nullMarker, 0, nullMarker.Length);
            }
            else
            {
                object fieldValue;
                SerializableFieldSet fieldSet = this.GetFieldSet(type);
                // Fields go into a separate stream first so their total byte count is known before
                // the length prefix is written.
                MemoryStream stream = new MemoryStream();
                for (int i = 0; i < fieldSet.GetFieldInfos().Length; i++)
                {
                    fieldValue = ReflectionHelper.GetFieldValue(obj, fieldSet.GetFieldInfos()[i].Name);
                    base.DoSerialize(stream, fieldSet.GetFieldInfos()[i].FieldType, fieldValue);
                }
                byte[] buffer = stream.ToArray();
                byte[] lengthBytes = ByteConverter.ToBytes<int>(buffer.Length);
                output.Write(lengthBytes, 0, lengthBytes.Length);
                output.Write(buffer, 0, buffer.Length);
            }
        }

        protected override object DoDeserializeComplicatedType(Type type, byte[] buffer, ref int offset)
        {
            // Only the sign of the length is used here; the fields that follow are read one at a
            // time, each call advancing offset.
            int length = ByteConverter.Parse<int>(buffer, ref offset);
            object obj = null;
            if (length > -1)
            {
                // Activator.CreateInstance(Type) needs a public parameterless constructor on
                // reference types and throws MissingMethodException without one.
                obj = Activator.CreateInstance(type);
                SerializableFieldSet fieldSet = this.GetFieldSet(type);
                for (int i = 0; i < fieldSet.GetFieldInfos().Length; i++)
                {
                    object fieldValue = base.DoDeserialize(fieldSet.GetFieldInfos()[i].FieldType, buffer, ref offset);
                    ReflectionHelper.SetFieldValue(obj, fieldSet.GetFieldInfos()[i].Name, fieldValue);
                }
            }
            return obj;
        }

        private SerializableFieldSet GetFieldSet(Type type)
        {
            lock (this.fieldSetCache)
            {
                if (this.fieldSetCache.ContainsKey(type))
                {
                    return this.fieldSetCache[type];
                }
                // Type.GetFields with these flags returns public and non-public instance fields,
                // but not private fields declared in base classes.
                FieldInfo[] fields = type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetField);
                List<FieldInfo> list = new List<FieldInfo>();
                foreach (FieldInfo info in fields)
                {
                    // Fields marked [NonSerialized] are left out of both writing and reading.
                    object[] customAttributes = info.GetCustomAttributes(typeof(NonSerializedAttribute), false);
                    if ((customAttributes == null) || (customAttributes.Length == 0))
                    {
                        list.Add(info);
                    }
                }
                // Sorting by name makes the order independent of reflection order, so renaming a
                // field changes where its bytes sit in the stream.
                list.Sort((x, y) => x.Name.CompareTo(y.Name));
                SerializableFieldSet fieldSet = new SerializableFieldSet(list.ToArray());
                this.fieldSetCache.Add(type, fieldSet);
                return fieldSet;
            }
        }
    }
}

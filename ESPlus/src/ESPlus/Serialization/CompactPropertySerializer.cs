/*
 * Property-based half of the compact format, used for message bodies. A type's readable and
 * writable public instance properties, indexers excluded, are collected once, sorted by name and
 * cached with an accessor; writing and reading walk that same list so both sides agree on order. A
 * type needs a parameterless constructor to be read back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ESBasic.Emit.ForEntity;
using ESBasic.Helpers;
using EntityPropertyCaching;

namespace ESPlus.Serialization
{
    /// <summary>
    /// Serializes an object by writing its public read-write properties in name order, behind a
    /// 4-byte length that is -1 for null. The sibling of CompactFieldSerializer.
    /// </summary>
    public class CompactPropertySerializer : BaseCompactSerializer
    {
        /// <summary>
        /// Default is one shared instance, so its cache is shared by every caller.
        /// </summary>
        private static CompactPropertySerializer instance = new CompactPropertySerializer();
        private Dictionary<Type, EntityPropertyCache> cacheDictionary = new Dictionary<Type, EntityPropertyCache>();

        public static CompactPropertySerializer Default
        {
            get { return instance; }
        }

        protected override void DoSerializeComplicatedType(Type type, object obj, MemoryStream output)
        {
            byte[] buffer = null;
            if (obj != null)
            {
                EntityPropertyCache cache = this.GetCache(type);
                // Properties go to a separate stream first so their total length is known before
                // the prefix is written. Example: BinaryInformationContract(5, {1,2,3}) writes
                // Content as 4 + 3 bytes, then InformationType as 4, giving a prefix of 11 and 15
                // bytes in all.
                MemoryStream stream = new MemoryStream();
                foreach (PropertyInfo info in cache.GetPropertyInfos())
                {
                    base.DoSerialize(stream, info.PropertyType, cache.GetPropertyQuicker().GetValue(obj, info.Name));
                }
                buffer = stream.ToArray();
            }
            byte[] len = ByteConverter.ToBytes<int>(buffer == null ? -1 : buffer.Length);
            output.Write(len, 0, len.Length);
            if (buffer != null)
            {
                output.Write(buffer, 0, buffer.Length);
            }
        }

        protected override object DoDeserializeComplicatedType(Type type, byte[] buffer, ref int offset)
        {
            // The length is only checked for sign; the properties are then read one by one rather
            // than skipped by it.
            if (ByteConverter.Parse<int>(buffer, ref offset) < 0)
            {
                return null;
            }
            object obj = Activator.CreateInstance(type);
            EntityPropertyCache cache = this.GetCache(type);
            foreach (PropertyInfo info in cache.GetPropertyInfos())
            {
                cache.GetPropertyQuicker().SetValue(obj, info.Name, base.DoDeserialize(info.PropertyType, buffer, ref offset));
            }
            return obj;
        }

        private EntityPropertyCache GetCache(Type type)
        {
            // The lock makes concurrent first uses of a type build and add its cache only once.
            lock (this.cacheDictionary)
            {
                EntityPropertyCache cache;
                if (!this.cacheDictionary.TryGetValue(type, out cache))
                {
                    List<PropertyInfo> list = new List<PropertyInfo>();
                    foreach (PropertyInfo info in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    {
                        if (info.CanRead && info.CanWrite && info.GetIndexParameters().Length == 0)
                        {
                            list.Add(info);
                        }
                    }
                    // Sorting by name makes the order independent of how reflection lists the
                    // properties.
                    list.Sort((x, y) => x.Name.CompareTo(y.Name));
                    cache = new EntityPropertyCache(new ReflectionPropertyQuicker(type), list.ToArray());
                    this.cacheDictionary.Add(type, cache);
                }
                return cache;
            }
        }
    }
}

/*
 * Core of the compact binary format. Serialize and Deserialize dispatch on the static type:
 * strings and byte arrays, then primitives and enums, and everything else to the derived class,
 * which calls back into DoSerialize and DoDeserialize for each member. Reading shares one offset
 * passed by ref through every nested call, so values must be read in exactly the order they were
 * written.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using ESBasic.Helpers;

namespace ESPlus.Serialization
{
    /// <summary>
    /// Writes the simple types itself: primitives and enums by their bytes, strings (UTF-8) and
    /// byte arrays behind a 4-byte length that is -1 for null. Every other type is left to the
    /// derived class.
    /// </summary>
    public abstract class BaseCompactSerializer : ICompactSerializer
    {
        /// <summary>
        /// Looked up once; the generic method is closed over each value type at call time.
        /// </summary>
        private static MethodInfo toBytesMethod = typeof(ByteConverter).GetMethod("ToBytes");
        private static MethodInfo parseMethod = typeof(ByteConverter).GetMethod("Parse");

        public byte[] Serialize<T>(T obj)
        {
            MemoryStream stream = new MemoryStream();
            this.DoSerialize(stream, typeof(T), obj);
            return stream.ToArray();
        }

        public T Deserialize<T>(byte[] buff, int offset)
        {
            // The offset is copied in, so the caller does not learn how many bytes were consumed.
            return (T)this.DoDeserialize(typeof(T), buff, ref offset);
        }

        protected abstract void DoSerializeComplicatedType(Type type, object obj, MemoryStream output);

        protected abstract object DoDeserializeComplicatedType(Type type, byte[] buffer, ref int offset);

        protected void DoSerialize(MemoryStream stream, Type type, object obj)
        {
            byte[] buff;
            if (type == typeof(string) || type == typeof(byte[]))
            {
                // A null string fails the is-check but casts to a null array, so both null kinds
                // write length -1 and no bytes; "ab" writes a 4-byte length of 2, then two bytes.
                byte[] data = (obj is string) ? Encoding.UTF8.GetBytes((string)obj) : (byte[])obj;
                buff = ByteConverter.ToBytes<int>(data == null ? -1 : data.Length);
                stream.Write(buff, 0, buff.Length);
                buff = data ?? new byte[0];
            }
            else if (type.IsPrimitive || type.IsEnum)
            {
                // An enum is written as its underlying type, so LogonResult.Failed goes out as the
                // int 1.
                Type valueType = type.IsEnum ? Enum.GetUnderlyingType(type) : type;
                object val = Convert.ChangeType(obj, valueType);
                buff = (byte[])toBytesMethod.MakeGenericMethod(valueType).Invoke(null, new object[] { val });
            }
            else
            {
                // Types such as decimal and DateTime are not primitive and land here.
                this.DoSerializeComplicatedType(type, obj, stream);
                return;
            }
            stream.Write(buff, 0, buff.Length);
        }

        protected object DoDeserialize(Type type, byte[] buffer, ref int offset)
        {
            if (type == typeof(string) || type == typeof(byte[]))
            {
                int len = ByteConverter.Parse<int>(buffer, ref offset);
                // A negative length stands for null; 0 yields an empty string or array.
                if (len < 0)
                {
                    return null;
                }
                byte[] data = new byte[len];
                Buffer.BlockCopy(buffer, offset, data, 0, len);
                offset += len;
                return type == typeof(string) ? (object)Encoding.UTF8.GetString(data) : data;
            }
            if (type.IsPrimitive || type.IsEnum)
            {
                Type valueType = type.IsEnum ? Enum.GetUnderlyingType(type) : type;
                object[] args = new object[] { buffer, offset };
                object val = parseMethod.MakeGenericMethod(valueType).Invoke(null, args);
                // Invoke writes the ref parameter back into the args array, so the advanced offset
                // is read from there.
                offset = (int)args[1];
                return type.IsEnum ? Enum.ToObject(type, val) : val;
            }
            return this.DoDeserializeComplicatedType(type, buffer, ref offset);
        }
    }
}

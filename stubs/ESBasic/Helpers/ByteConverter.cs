// Stand-in for the ESBasic library: a small working replacement written from its callers.
using System;

namespace ESBasic.Helpers
{
    /// <summary>
    /// Primitive values to and from their little-endian bytes.
    /// </summary>
    public static class ByteConverter
    {
        public static byte[] ToBytes<T>(T val) where T : struct
        {
            object obj = val;
            switch (Type.GetTypeCode(typeof(T)))
            {
                case TypeCode.Boolean: return BitConverter.GetBytes((bool)obj);
                case TypeCode.Byte: return new byte[] { (byte)obj };
                case TypeCode.SByte: return new byte[] { (byte)(sbyte)obj };
                case TypeCode.Char: return BitConverter.GetBytes((char)obj);
                case TypeCode.Int16: return BitConverter.GetBytes((short)obj);
                case TypeCode.UInt16: return BitConverter.GetBytes((ushort)obj);
                case TypeCode.Int32: return BitConverter.GetBytes((int)obj);
                case TypeCode.UInt32: return BitConverter.GetBytes((uint)obj);
                case TypeCode.Int64: return BitConverter.GetBytes((long)obj);
                case TypeCode.UInt64: return BitConverter.GetBytes((ulong)obj);
                case TypeCode.Single: return BitConverter.GetBytes((float)obj);
                case TypeCode.Double: return BitConverter.GetBytes((double)obj);
                default: throw new NotSupportedException(typeof(T).FullName);
            }
        }

        public static T Parse<T>(byte[] buff, ref int offset) where T : struct
        {
            object val;
            int size;
            switch (Type.GetTypeCode(typeof(T)))
            {
                case TypeCode.Boolean: val = BitConverter.ToBoolean(buff, offset); size = 1; break;
                case TypeCode.Byte: val = buff[offset]; size = 1; break;
                case TypeCode.SByte: val = (sbyte)buff[offset]; size = 1; break;
                case TypeCode.Char: val = BitConverter.ToChar(buff, offset); size = 2; break;
                case TypeCode.Int16: val = BitConverter.ToInt16(buff, offset); size = 2; break;
                case TypeCode.UInt16: val = BitConverter.ToUInt16(buff, offset); size = 2; break;
                case TypeCode.Int32: val = BitConverter.ToInt32(buff, offset); size = 4; break;
                case TypeCode.UInt32: val = BitConverter.ToUInt32(buff, offset); size = 4; break;
                case TypeCode.Int64: val = BitConverter.ToInt64(buff, offset); size = 8; break;
                case TypeCode.UInt64: val = BitConverter.ToUInt64(buff, offset); size = 8; break;
                case TypeCode.Single: val = BitConverter.ToSingle(buff, offset); size = 4; break;
                case TypeCode.Double: val = BitConverter.ToDouble(buff, offset); size = 8; break;
                default: throw new NotSupportedException(typeof(T).FullName);
            }
            offset += size;
            return (T)val;
        }
    }
}

// Stand-in for the ESFramework library: a small working replacement written from its callers.
using System;
using System.IO;

namespace ESFramework.Engine.Tcp
{
    /// <summary>
    /// A frame is a 4-byte length and then that many bytes.
    /// </summary>
    public static class FrameHelper
    {
        public static void Write(Stream stream, byte[] data)
        {
            byte[] frame = new byte[4 + data.Length];
            BitConverter.GetBytes(data.Length).CopyTo(frame, 0);
            data.CopyTo(frame, 4);
            stream.Write(frame, 0, frame.Length);
        }

        /// <summary>
        /// Null when the stream has ended.
        /// </summary>
        public static byte[] Read(Stream stream)
        {
            byte[] len = ReadExactly(stream, 4);
            return len == null ? null : ReadExactly(stream, BitConverter.ToInt32(len, 0));
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buff = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = stream.Read(buff, offset, count - offset);
                if (read <= 0)
                {
                    return null;
                }
                offset += read;
            }
            return buff;
        }
    }
}

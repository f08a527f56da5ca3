/*
 * Turns values into bytes and reads them back from a buffer offset.
 */
namespace ESPlus.Serialization
{
    public interface ICompactSerializer
    {
        byte[] Serialize<T>(T obj);
        T Deserialize<T>(byte[] buff, int offset);
    }
}

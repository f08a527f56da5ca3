/*
 * Chooses whether serialization works over properties or fields; Property is zero and the default.
 */
namespace ESPlus.Core
{
    public enum SerializeStrategy
    {
        Property,
        Field
    }
}

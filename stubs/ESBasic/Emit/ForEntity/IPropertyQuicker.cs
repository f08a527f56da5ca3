// Stand-in for the ESBasic library: a small working replacement written from its callers.
namespace ESBasic.Emit.ForEntity
{
    /// <summary>
    /// Reads and writes an entity's properties by name.
    /// </summary>
    public interface IPropertyQuicker
    {
        object GetValue(object entity, string propertyName);
        void SetValue(object entity, string propertyName, object val);
    }
}

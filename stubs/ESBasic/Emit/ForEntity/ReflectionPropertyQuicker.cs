// Stand-in for the ESBasic library: a reflection-based IPropertyQuicker.
using System;

namespace ESBasic.Emit.ForEntity
{
    public class ReflectionPropertyQuicker : IPropertyQuicker
    {
        private Type entityType;

        public ReflectionPropertyQuicker(Type _entityType)
        {
            this.entityType = _entityType;
        }

        public object GetValue(object entity, string propertyName)
        {
            return this.entityType.GetProperty(propertyName).GetValue(entity, null);
        }

        public void SetValue(object entity, string propertyName, object val)
        {
            this.entityType.GetProperty(propertyName).SetValue(entity, val, null);
        }
    }
}

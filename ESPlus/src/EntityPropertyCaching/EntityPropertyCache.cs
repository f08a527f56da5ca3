/*
 * Holds an IPropertyQuicker and a PropertyInfo array, set through the constructor or setter
 * methods and returned unchanged by the getters, storing the references exactly as given with no
 * checks.
 */
using System.Reflection;
using ESBasic.Emit.ForEntity;
namespace EntityPropertyCaching {
    internal sealed class EntityPropertyCache {
        private IPropertyQuicker propertyQuicker;
        private PropertyInfo[] propertyInfos;
        /// <summary>
        /// Leaves both fields null, so both getters return null until the matching setters are
        /// called.
        /// </summary>
        public EntityPropertyCache() {
        }
        public EntityPropertyCache(IPropertyQuicker quicker, PropertyInfo[] ary) {
            propertyQuicker = quicker;
            propertyInfos = ary;
        }
        public IPropertyQuicker GetPropertyQuicker() {
            return propertyQuicker;
        }
        public void SetPropertyQuicker(IPropertyQuicker value) {
            propertyQuicker = value;
        }
        public PropertyInfo[] GetPropertyInfos() {
            return propertyInfos;
        }
        public void SetPropertyInfos(PropertyInfo[] value) {
            propertyInfos = value;
        }
    }
}

using UnityEngine;
using System.Reflection;

namespace SoltaVex.Core {
    /// <summary>
    /// Component extensions
    /// </summary>
    public static class ComponentExtensions {
        /// <summary>
        /// Copies a component from one object to another and returns the new component
        /// </summary>
        /// <typeparam name="T">Component type</typeparam>
        /// <param name="component">Source component to copy</param>
        /// <param name="target">GameObject to copy to</param>
        /// <returns>returns the new component</returns>
        public static T CopyTo<T>(this Component component, GameObject target, bool alwaysAdd) where T : Component {

            // A missing source or target returns null and adds nothing.
            if (component == null || target == null)
                return null;

            T dst = null;
            // With alwaysAdd, a new component is added even if the target already has one of type
            // T.
            if (alwaysAdd) {
                dst = target.AddComponent<T>();
            } else {
                dst = target.GetComponent<T>();

                if (dst == null)
                    dst = target.AddComponent<T>();
            }

            // Members are read from the source's runtime type. If dst is not that type, SetValue
            // throws.
            System.Type type = component.GetType();
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Default;

            // Copy Fields
            FieldInfo[] fields = type.GetFields(flags);
            // Private fields declared in base classes are not returned for the derived type, so
            // they are not copied.
            foreach (FieldInfo field in fields) {
                field.SetValue(dst, field.GetValue(component));
            }

            // Copy Properties
            PropertyInfo[] properties = type.GetProperties(flags);
            foreach (PropertyInfo prop in properties) {
                // Read-only properties can't be set, and "name" is skipped so the target object
                // keeps its own name.
                if (!prop.CanWrite || (prop.Name == "name"))
                    continue;
                prop.SetValue(dst, prop.GetValue(component, null), null);
            }

            return dst;
        }
    }
}

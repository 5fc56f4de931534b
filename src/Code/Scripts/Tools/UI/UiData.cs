/*
 * Fills the public fields of a subclass from a GameObject hierarchy, matching each field by name.
 * InitFrom looks for a descendant whose name equals the field's name. It stores that object in
 * GameObject fields and the object's component of the field's type in Component-derived fields. A
 * lookup that finds nothing throws, unless the field carries the Optional attribute; the field is
 * then set to null.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using TaldaRio.Extensions;
using TaldaRio.Helpers.CrossPlatform;
using UnityEngine;

namespace TaldaRio
{
    class UiData
    {
        /// <summary>
        /// Marks a field whose object or component may be absent; InitFrom then leaves the field
        /// null instead of throwing.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        public class Optional : Attribute
        {
        }

        public void InitFrom (GameObject root)
        {
            var that = this.ThrowIfNull();
            var fields = that.GetType().GetFields(BindingFlags.Public|BindingFlags.Instance);
            foreach (var field in fields)
            {
                var type = field.FieldType;
                if (type == typeof(GameObject))
                {
                    field.SetValue(that, FindGameObject(root, that, field));
                }
                else if (type.IsSubclassOfX(typeof(Component)))
                {
                    field.SetValue(that, FindComponent(root, that, field));
                }
                else 
                {
                    // A public instance field of any other type stops the fill, and the fields set
                    // before it keep their values.
                    throw new SerializationException("Field has type " + type.Name + ", which is neither GameObject nor Component-derived");
                }
            }
        }

        static Component FindComponent(GameObject root, object ui, FieldInfo field)
        {
            // For a non-optional field, a missing object throws from FindGameObject before the
            // component is looked up.
            var ret = FindGameObject(root, ui, field).NullChain(go => go.GetComponent(field.FieldType));
            if (ret == null && !IsOptional(field))
            {
                throw new NullReferenceException(field.FieldType + " component not found in " + root.name + ": " + field.Name);
            }
            return ret;
        }

        static GameObject FindGameObject(GameObject root, object ui, FieldInfo field)
        {
            var ret = FindTransform(root.transform, ui, field.Name).NullChain(t => t.gameObject);
            if (ret == null && !IsOptional(field))
            {
                throw new NullReferenceException("GameObject not found in " + root.name + ": " + field.Name);
            }
            return ret;
        }
        
        /// <summary>
        /// Searches the direct children first, then the children of each child, then recurses into
        /// each child in order. For example, if root has children A and B, B has child X, and A has
        /// grandchild A/C/X, the result is B/X, because the second step finds it before recursion
        /// starts.
        /// </summary>
        static Transform FindTransform(Transform root, object ui, String name)
        {
            var ret = root.FindChild(name);
            if (ret == null)
            {
                ret = root.Children().Select(t => t.FindChild(name)).FirstOrDefault(t => t != null) ??
                      root.Children().Select(t => FindTransform(t, ui, name)).FirstOrDefault(t => t != null);
            }
            return ret;
        }

        static bool IsOptional(FieldInfo field)
        {
            return field.GetCustomAttributesX(typeof(Optional), false).Length > 0;
        }
    }
}

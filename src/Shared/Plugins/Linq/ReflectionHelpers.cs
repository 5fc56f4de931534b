/*
 * Wraps System.Type and MemberInfo reflection queries in X-suffixed extension methods, so every
 * caller uses one call shape, and adds two member helpers. GetMemberType classifies a MemberInfo
 * by its runtime reflection class. GetUnderlyingType uses that classification to return the field,
 * property or event-handler type.
 */
using System;
using System.Reflection;

namespace TaldaRio.Helpers.CrossPlatform
{
    public static class ReflectionHelpers
    {
        /// <summary>
        /// Each wrapper below forwards directly to the Type or MemberInfo member of the same name.
        /// For example, typeof(object).IsAssignableFromX(typeof(string)) is true.
        /// </summary>
        public static bool IsAssignableFromX(this Type type, Type other)
        {
            return type.IsAssignableFrom(other);
        }

        public static bool IsSubclassOfX(this Type type, Type other)
        {
            return type.IsSubclassOf(other);
        }

        public static bool IsPrimitiveTypeX(this Type type)
        {
            return type.IsPrimitive;
        }

        public static bool IsPublicX(this Type type)
        {
            return type.IsPublic;
        }

        public static bool IsNotPublicX(this Type type)
        {
            return type.IsNotPublic;
        }

        public static bool IsValueTypeX(this Type type)
        {
            return type.IsValueType;
        }

        public static bool IsArrayX(this Type type)
        {
            return type.IsArray;
        }

        public static bool IsEnumX(this Type type)
        {
            return type.IsEnum;
        }

        public static Type GetElementTypeX(this Type type)
        {
            return type.GetElementType();
        }

        public static object[] GetCustomAttributesX(this Type type, bool inherit)
        {
            return type.GetCustomAttributes(inherit);
        }

        public static object[] GetCustomAttributesX(this Type type, Type attributeType, bool inherit)
        {
            return type.GetCustomAttributes(attributeType, inherit);
        }

        public static object[] GetCustomAttributesX(this MemberInfo field, bool inherit)
        {
            return field.GetCustomAttributes(inherit);
        }

        public static object[] GetCustomAttributesX(this MemberInfo field, Type attributeType, bool inherit)
        {
            return field.GetCustomAttributes(attributeType, inherit);
        }

        /// <summary>
        /// Each branch tests a distinct reflection class. Anything that is not a field,
        /// constructor, property, event or method falls through to the type case below.
        /// </summary>
        public static MemberTypes GetMemberType(this MemberInfo member)
        {
            if(member is FieldInfo) return MemberTypes.Field;
            if(member is ConstructorInfo) return MemberTypes.Constructor;
            if(member is PropertyInfo) return MemberTypes.Property;
            if(member is EventInfo) return MemberTypes.Event;
            if(member is MethodInfo) return MemberTypes.Method;

            // This checks the visibility of the MemberInfo object's own runtime class. If that
            // class is top-level, public or not, the result is TypeInfo; otherwise it is
            // NestedType.
            var fakeType = member.GetType();
            return (fakeType.IsPublicX() || fakeType.IsNotPublicX()) ? MemberTypes.TypeInfo : MemberTypes.NestedType;
        }

        /// <summary>
        /// Returns the value type carried by a field, property or event. Constructors, methods and
        /// types have no such single type, so they reach the ArgumentException.
        /// </summary>
        public static Type GetUnderlyingType(this MemberInfo member)
        {
            switch(member.GetMemberType())
            {
                case MemberTypes.Field:
                    return ((FieldInfo)member).FieldType;
                case MemberTypes.Property:
                    return ((PropertyInfo)member).PropertyType;
                case MemberTypes.Event:
                    // For an event, this is the delegate type of its handler, such as
                    // EventHandler.
                    return ((EventInfo)member).EventHandlerType;
                default:
                    throw new ArgumentException("MemberInfo must be if type FieldInfo, PropertyInfo or EventInfo", "member");
            }
        }
    }
}

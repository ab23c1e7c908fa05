/*
 * Reflection helpers on Type for deciding whether a type can be instantiated or assigned to
 * another type, including open generic definitions. CanBeCastTo short-circuits on null, identity
 * and abstract or interface types before turning to the generic matching in CheckGenericType.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welnevel.Ted.Editor.Helpers
{
    public static class TypeExtensions
    {
        public static bool IsConcrete(this Type type)
        {
            return !type.IsAbstract && !type.IsInterface;
        }

        public static bool CanBeCreated(this Type type)
        {
            return type.IsConcrete() && type.HasConstructors();
        }

        public static bool HasConstructors(this Type type)
        {
            return type.GetConstructors().Any();
        }

        public static IEnumerable<Type> GetBaseTypes(this Type type)
        {
            // Yields ancestors from nearest to farthest. For ArgumentNullException this is
            // ArgumentException, SystemException, Exception and Object.
            if (type == null) yield break;
            if (type.BaseType == null) yield break;

            yield return type.BaseType;

            foreach (var bt in GetBaseTypes(type.BaseType))
            {
                yield return bt;
            }
        }

        public static bool CanBeCastTo(this Type pluggedType, Type pluginType)
        {
            if (pluggedType == null) return false;

            if (pluggedType == pluginType) return true;

            // An abstract or interface source type is refused, even when it would be assignable.
            if (pluggedType.IsInterfaceOrAbstract()) return false;

            // With a target such as IEnumerable<>, the generic-definition matching decides instead
            // of IsAssignableFrom.
            if (pluginType.IsOpenGeneric()) return pluggedType.CheckGenericType(pluginType);

            if (pluggedType.IsOpenGeneric()) return false;

            return pluginType.IsAssignableFrom(pluggedType);
        }

        public static bool CanBeCastTo<PLUGINTYPE>(this Type pluggedType)
        {
            return CanBeCastTo(pluggedType, typeof (PLUGINTYPE));
        }

        public static bool IsInterfaceOrAbstract(this Type type)
        {
            return type.IsInterface || type.IsAbstract;
        }

        public static bool IsOpenGeneric(this Type type)
        {
            return type.IsGenericTypeDefinition || type.ContainsGenericParameters;
        }

        private static bool CheckGenericType(this Type pluggedType, Type pluginType)
        {
            // List<int> against IEnumerable<> passes through the interface loop below, because
            // IEnumerable<int> has that definition.
            if (pluginType.IsAssignableFrom(pluggedType)) return true;

            foreach (var interfaceType in pluggedType.GetInterfaces())
            {
                if (!interfaceType.IsGenericType) continue;

                if (interfaceType.GetGenericTypeDefinition() == pluginType) return true;
            }

            // Only a generic base is followed. The recursion continues from its generic
            // definition, so the walk ends at the first non-generic base.
            if (pluggedType.BaseType != null && pluggedType.BaseType.IsGenericType)
            {
                Type generic = pluggedType.BaseType.GetGenericTypeDefinition();
                if (generic == pluginType) return true;

                return CheckGenericType(generic, pluginType);
            }

            return false;
        }
    }
}

using System;
using System.Collections.Generic;

using UnityEngine;

namespace ColossalFramework.Packaging
{
    /// <summary>
    /// The header in front of each serialized object: its type's full name (empty for null) and the name
    /// it is stored under; a component's header is its type's full name alone.
    /// </summary>
    public static class AssetSerializer
    {
        private static readonly Dictionary<string, Type> sTypes = new Dictionary<string, Type>();

        /// <summary>
        /// False for null, whose header is all there is.
        /// </summary>
        public static bool SerializeHeader(string name, object o, PackageWriter writer)
        {
            writer.Write(o == null ? string.Empty : o.GetType().FullName);
            writer.Write(name ?? string.Empty);
            return o != null;
        }

        /// <summary>
        /// True for the component types that PackageSerializer writes a body for.
        /// </summary>
        public static bool SerializeHeader(Component component, PackageWriter writer)
        {
            writer.Write(component.GetType().FullName);
            return HasBody(component.GetType());
        }

        internal static bool HasBody(Type componentType)
        {
            return typeof(Transform).IsAssignableFrom(componentType) ||
                   typeof(MeshFilter).IsAssignableFrom(componentType) ||
                   typeof(MeshRenderer).IsAssignableFrom(componentType) ||
                   typeof(SkinnedMeshRenderer).IsAssignableFrom(componentType) ||
                   typeof(Animator).IsAssignableFrom(componentType) ||
                   typeof(MonoBehaviour).IsAssignableFrom(componentType);
        }

        /// <summary>
        /// Reads the header that SerializeHeader(name, o, writer) wrote: the type name, empty for null.
        /// </summary>
        internal static string DeserializeHeader(PackageReader reader, out string name)
        {
            var typeName = reader.ReadString();
            name = reader.ReadString();
            return typeName;
        }

        /// <summary>
        /// The type of that full name in any loaded assembly.
        /// </summary>
        internal static Type FindType(string fullName)
        {
            lock (sTypes)
            {
                Type type;
                if (!sTypes.TryGetValue(fullName, out type))
                {
                    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        type = assembly.GetType(fullName);
                        if (type != null)
                        {
                            sTypes[fullName] = type;
                            break;
                        }
                    }
                }
                if (type == null)
                {
                    throw new TypeLoadException("Type " + fullName + " of a packaged object was not found");
                }
                return type;
            }
        }
    }
}

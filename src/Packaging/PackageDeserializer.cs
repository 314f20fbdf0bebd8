/*
 * Turns a package stream back into engine objects. Deserialize reads a header, resolves its type
 * name through AssetSerializer.FindType and picks a reader by type: textures, materials, meshes,
 * game objects, lone components, or anything else. Game objects read their components one after
 * another through DeserializeComponent. Scriptable objects, plain objects and MonoBehaviours fill
 * their fields through DeserializeFields and DeserializeSingleObject. References to other assets
 * are stored as checksums, which the package turns back into objects. Every step consumes the
 * stream in order, so a reader that takes too few or too many bytes shifts every later read.
 */
using System;
using System.Reflection;

using UnityEngine;

using ColossalFramework.Importers;

using Object = UnityEngine.Object;

namespace ColossalFramework.Packaging
{
    /// <summary>
    /// Rebuilds what PackageSerializer wrote, reading each layout in the order it was written. Referenced
    /// assets are instantiated again from the same package by their checksum.
    /// </summary>
    public static class PackageDeserializer
    {
        /// <summary>
        /// The reading side of PackageSerializer's custom hook: gives the object of that type read from the
        /// reader, or null to leave the reading to the built-in layouts. It is asked wherever the writing
        /// hook is.
        /// </summary>
        public delegate object CustomDeserializeHandler(Package p, Type type, PackageReader r);

        /// <summary>
        /// A single static hook for all packages; null means only the built-in layouts are used.
        /// </summary>
        private static CustomDeserializeHandler m_CustomDeserializer;

        /// <summary>
        /// Replaces any earlier handler for every package; passing null removes the hook.
        /// </summary>
        public static void SetCustomDeserializer(CustomDeserializeHandler handler)
        {
            m_CustomDeserializer = handler;
        }

        public static object Deserialize(Package package, PackageReader reader)
        {
            string name;
            var typeName = AssetSerializer.DeserializeHeader(reader, out name);
            // An empty type name is how a null object is written; nothing follows its header, so
            // the reader is already at the next object.
            if (typeName.Length == 0)
            {
                return null;
            }
            // Throws TypeLoadException when no loaded assembly has the type.
            var type = AssetSerializer.FindType(typeName);

            // An Image is read the same way as a texture, so both come back as a Texture2D built
            // from DDS bytes.
            if (typeof(Texture).IsAssignableFrom(type) || type == typeof(Image))
            {
                return DeserializeTexture(name, reader);
            }
            if (type == typeof(Material))
            {
                return DeserializeMaterial(package, name, reader);
            }
            if (type == typeof(Mesh))
            {
                return DeserializeMesh(name, reader);
            }
            if (type == typeof(GameObject))
            {
                return DeserializeGameObject(package, name, reader);
            }
            // A component stored on its own gets a fresh GameObject named after it, and the
            // component is what is returned.
            if (typeof(Component).IsAssignableFrom(type))
            {
                return DeserializeComponent(package, new GameObject(name), reader);
            }
            return DeserializeObject(package, name, type, reader);
        }

        private static T Instantiate<T>(Package package, PackageReader reader) where T : class
        {
            // The cast gives null instead of throwing when the instance is not a T.
            return package.InstantiateByChecksum(reader.ReadAsset()) as T;
        }

        private static Texture2D DeserializeTexture(string name, PackageReader reader)
        {
            // The layout is the linear flag, the aniso level, an Int32 byte count and then that
            // many DDS bytes; linear chooses the texture's colour space in CreateTexture.
            var linear = reader.ReadBoolean();
            var anisoLevel = reader.ReadInt32();
            var texture = new Image(reader.ReadBytes(reader.ReadInt32())).CreateTexture(linear);
            texture.name = name;
            texture.anisoLevel = anisoLevel;
            return texture;
        }

        private static Material DeserializeMaterial(Package package, string name, PackageReader reader)
        {
            var material = new Material(Shader.Find(reader.ReadString()));
            material.name = name;
            // Each property is a kind tag, the property name and a value whose layout the tag
            // chooses. For example, tag 2 with "_Cutoff" is followed by a single float. Tag 3 has
            // a flag first; true means no texture, and then no checksum follows.
            var count = reader.ReadInt32();
            for (var i = 0; i < count; ++i)
            {
                var tag = reader.ReadInt32();
                var property = reader.ReadString();
                switch (tag)
                {
                    case 0:
                        material.SetColor(property, reader.ReadColor());
                        break;
                    case 1:
                        material.SetVector(property, reader.ReadVector4());
                        break;
                    case 2:
                        material.SetFloat(property, reader.ReadSingle());
                        break;
                    case 3:
                        material.SetTexture(property, reader.ReadBoolean() ? null : Instantiate<Texture>(package, reader));
                        break;
                    default:
                        // The size of an unknown value cannot be known, so reading cannot go on
                        // past it.
                        throw new FormatException("Material " + name + " has a property of unknown kind " + tag);
                }
            }
            return material;
        }

        private static Mesh DeserializeMesh(string name, PackageReader reader)
        {
            var mesh = new Mesh();
            mesh.name = name;
            // Vertices come first, because Unity checks the length of the other per-vertex arrays
            // against the vertex count.
            mesh.vertices = reader.ReadVector3Array();
            mesh.colors = reader.ReadColorArray();
            mesh.uv = reader.ReadVector2Array();
            mesh.normals = reader.ReadVector3Array();
            mesh.tangents = reader.ReadVector4Array();
            mesh.boneWeights = reader.ReadBoneWeightArray();
            mesh.bindposes = reader.ReadMatrix4x4Array();
            // The count is set before the loop, because SetTriangles needs the submesh index to
            // exist. A count of 2 means that two Int32 arrays follow.
            mesh.subMeshCount = reader.ReadInt32();
            for (var i = 0; i < mesh.subMeshCount; ++i)
            {
                mesh.SetTriangles(reader.ReadInt32Array(), i);
            }
            return mesh;
        }

        private static GameObject DeserializeGameObject(Package package, string name, PackageReader reader)
        {
            var gameObject = new GameObject(name);
            // The layout is the tag, the layer, the active flag, the component count and then the
            // components themselves.
            gameObject.tag = reader.ReadString();
            gameObject.layer = reader.ReadInt32();
            var active = reader.ReadBoolean();
            var count = reader.ReadInt32();
            for (var i = 0; i < count; ++i)
            {
                DeserializeComponent(package, gameObject, reader);
            }
            // The active state is applied only after every component is added and read, so an
            // object stored as inactive stays active while its components are filled.
            gameObject.SetActive(active);
            return gameObject;
        }

        private static Component DeserializeComponent(Package package, GameObject gameObject, PackageReader reader)
        {
            // Every component starts with its type name. A GameObject always has a Transform
            // already, so the Transform is reused instead of being added.
            var type = AssetSerializer.FindType(reader.ReadString());
            var component = type == typeof(Transform) ? gameObject.transform : gameObject.AddComponent(type);
            // For these types only the name was written, so there is nothing more to read.
            if (!AssetSerializer.HasBody(type))
            {
                return component;
            }

            if (component is Transform)
            {
                var transform = (Transform)component;
                // The values are local, so they are taken relative to whatever parent the object
                // later gets.
                transform.localPosition = reader.ReadVector3();
                transform.localRotation = reader.ReadQuaternion();
                transform.localScale = reader.ReadVector3();
            }
            else if (component is MeshFilter)
            {
                ((MeshFilter)component).sharedMesh = Instantiate<Mesh>(package, reader);
            }
            else if (component is MeshRenderer)
            {
                ((MeshRenderer)component).sharedMaterials = ReadMaterials(package, reader);
            }
            else if (component is SkinnedMeshRenderer)
            {
                var smr = (SkinnedMeshRenderer)component;
                // The materials are read before the mesh, and this order has to match the order in
                // the stream.
                smr.sharedMaterials = ReadMaterials(package, reader);
                smr.sharedMesh = Instantiate<Mesh>(package, reader);
            }
            else if (component is Animator)
            {
                var animator = (Animator)component;
                animator.applyRootMotion = reader.ReadBoolean();
                // Both enums are stored as Int32.
                animator.updateMode = (AnimatorUpdateMode)reader.ReadInt32();
                animator.cullingMode = (AnimatorCullingMode)reader.ReadInt32();
            }
            else
            {
                // HasBody leaves only MonoBehaviours to reach this branch; their fields use the
                // same layout as plain objects.
                DeserializeFields(package, component, reader);
            }
            return component;
        }

        private static Material[] ReadMaterials(Package package, PackageReader reader)
        {
            // An Int32 count, then one checksum for each slot.
            var materials = new Material[reader.ReadInt32()];
            for (var i = 0; i < materials.Length; ++i)
            {
                materials[i] = Instantiate<Material>(package, reader);
            }
            return materials;
        }

        /// <summary>
        /// A scriptable object or a plain object: the custom hook first, then the fields.
        /// </summary>
        private static object DeserializeObject(Package package, string name, Type type, PackageReader reader)
        {
            if (m_CustomDeserializer != null)
            {
                // A non-null result is used as it is: no name is set and no fields are read.
                var custom = m_CustomDeserializer(package, type, reader);
                if (custom != null)
                {
                    return custom;
                }
            }

            // Unity requires CreateInstance for a ScriptableObject. For other types, passing true
            // lets Activator use a non-public parameterless constructor, and it throws when the
            // type has none.
            var instance = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : Activator.CreateInstance(type, true);
            if (instance is Object)
            {
                ((Object)instance).name = name;
            }
            DeserializeFields(package, instance, reader);
            return instance;
        }

        /// <summary>
        /// The field count, then per field its header and, unless null, its value: an array as its length
        /// and each element. The field's declared type decides how a value was written; a field that no
        /// longer exists is read by the type in its header and dropped.
        /// </summary>
        private static void DeserializeFields(Package package, object obj, PackageReader reader)
        {
            // For example, a count of 3 means three field records follow, including any that were
            // written as null.
            var count = reader.ReadInt32();
            for (var i = 0; i < count; ++i)
            {
                string fieldName;
                var typeName = AssetSerializer.DeserializeHeader(reader, out fieldName);
                // A null field has only its header, so the field keeps whatever value the
                // constructor gave it.
                if (typeName.Length == 0)
                {
                    continue;
                }

                // Private fields are found only on the runtime type itself, not on its base
                // classes, so such a field is treated as gone.
                var field = obj.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // When the type named in the header no longer exists either, FindType throws.
                var fieldType = field != null ? field.FieldType : AssetSerializer.FindType(typeName);
                object value;
                if (fieldType.IsArray)
                {
                    var elementType = fieldType.GetElementType();
                    var elements = Array.CreateInstance(elementType, reader.ReadInt32());
                    for (var j = 0; j < elements.Length; ++j)
                    {
                        // Each element goes through DeserializeSingleObject, so the custom hook is
                        // also asked once per element.
                        elements.SetValue(DeserializeSingleObject(package, elementType, reader), j);
                    }
                    value = elements;
                }
                else
                {
                    value = DeserializeSingleObject(package, fieldType, reader);
                }

                // The value is still read for a missing field, so the stream stays in step with
                // later fields.
                if (field != null)
                {
                    field.SetValue(obj, value);
                }
            }
        }

        /// <summary>
        /// The reverse of PackageSerializer.SerializeSingleObject; a type that it only logged has no data.
        /// </summary>
        private static object DeserializeSingleObject(Package package, Type type, PackageReader reader)
        {
            if (m_CustomDeserializer != null)
            {
                var custom = m_CustomDeserializer(package, type, reader);
                if (custom != null)
                {
                    return custom;
                }
            }

            // A referenced scriptable object or game object comes back as a new instance made from
            // the asset with that checksum.
            if (typeof(ScriptableObject).IsAssignableFrom(type) || typeof(GameObject).IsAssignableFrom(type))
            {
                return package.InstantiateByChecksum(reader.ReadAsset());
            }
            // A Package.Asset is looked up, not instantiated, and it is handled before
            // ReadUnityType, which could only return its checksum string.
            if (type == typeof(Package.Asset))
            {
                return package.FindByChecksum(reader.ReadAsset());
            }
            if (PackageSerializer.IsUnityType(type))
            {
                return reader.ReadUnityType(type);
            }
            // Nothing is read for any other type, so the value is null.
            return null;
        }
    }
}

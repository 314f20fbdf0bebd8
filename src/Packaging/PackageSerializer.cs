/*
 * Writes Unity objects (materials, textures, images, meshes, game objects with their components,
 * MonoBehaviours, ScriptableObjects and plain objects) into a package stream through a
 * PackageWriter. A GameObject is written as tag, layer and active flag, then a component count,
 * then each component. Each component body is chosen by its runtime type after
 * AssetSerializer.SerializeHeader returns true. Referenced textures, meshes, materials and nested
 * objects are not written inline: they are registered with package.AddAsset, and its result is
 * written in their place. The object, ScriptableObject and single-value paths first offer each
 * value to a shared custom handler; if it returns true, the default output is skipped.
 */
using System;
using System.Linq;
using System.Reflection;

using UnityEngine;

using ColossalFramework.Globalization;
using ColossalFramework.Importers;
using ColossalFramework.IO;

namespace ColossalFramework.Packaging
{
    public static class PackageSerializer
    {
        /// <summary>
        /// The handler receives the package, the object and the writer. Returning true means it has
        /// written the object itself; returning false lets the default serialization run.
        /// </summary>
        public delegate bool CustomSerializeHandler(Package p, object o, PackageWriter w);

        /// <summary>
        /// Static state shared by every caller in the process; null means no custom handler, and
        /// only SetCustomSerializer changes it.
        /// </summary>
        private static CustomSerializeHandler m_CustomSerializer = null;

        public static bool hasCustomSerializer
        {
            get
            {
                return m_CustomSerializer != null;
            }
        }
        public static CustomSerializeHandler customSerializer
        {
            get
            {
                return m_CustomSerializer;
            }
        }

        /// <summary>
        /// Replaces any earlier handler; passing null makes hasCustomSerializer false, so only
        /// default serialization runs afterwards.
        /// </summary>
        public static void SetCustomSerializer(CustomSerializeHandler handler)
        {
            m_CustomSerializer = handler;
        }

        ///////////////////////////////////////////////////////////////////////////////////////////

        #region INTERNAL_METHODS

        internal static void Serialize(Package package, Material material, PackageWriter writer)
        {
            // Layout is the shader name, a property count, then one entry per present property: a
            // kind tag (0 colour, 1 vector, 2 float, 3 texture), the property name and its value.
            writer.Write(material.shader.name);
            var count = ShaderUtil.CountBoundProperties(material);
            writer.Write(count);

            // Colour properties
            for (int i = 0; i < ShaderUtil.colorProps.Length; ++i)
            {
                var v = ShaderUtil.colorProps[i];
                // Only properties the material actually has are written, so names in ShaderUtil's
                // lists that the shader lacks produce no entry at all.
                if (material.HasProperty(v))
                {
                    writer.Write(0);
                    writer.Write(v);
                    writer.Write(material.GetColor(v));
                }
            }

            // Vector properties
            for (int i = 0; i < ShaderUtil.vectorProps.Length; ++i)
            {
                var v = ShaderUtil.vectorProps[i];
                if (material.HasProperty(v))
                {
                    writer.Write(1);
                    writer.Write(v);
                    writer.Write(material.GetVector(v));
                }
            }

            // Float properties
            for (int i = 0; i < ShaderUtil.floatProps.Length; ++i)
            {
                var v = ShaderUtil.floatProps[i];
                if (material.HasProperty(v))
                {
                    writer.Write(2);
                    writer.Write(v);
                    writer.Write(material.GetFloat(v));
                }
            }

            // Texture properties
            for (int i = 0; i < ShaderUtil.textureProps.Length; ++i)
            {
                var v = ShaderUtil.textureProps[i];
                if (material.HasProperty(v))
                {
                    writer.Write(3);
                    writer.Write(v);
                    var texture = material.GetTexture(v);

                    // A bool precedes every texture entry; when it is true no texture is bound and
                    // nothing more is written for this property.
                    var isNull = texture == null;
                    writer.Write(isNull);
                    if (!isNull)
                    {
                        // Properties whose names contain any of these substrings get forceLinear
                        // set to true; every texture here is stored as compressed DDS.
                        var forceLinear = v.Contains("_XYSMap") ||
                                          v.Contains("_ACIMap") ||
                                          v.Contains("_XYCAMap") ||
                                          v.Contains("_APRMap");
                        // The texture becomes its own package asset under its name, and only the
                        // AddAsset result goes into the material record.
                        writer.Write(package.AddAsset(texture.name, texture, true, Image.BufferFileFormat.DDS, true, forceLinear));
                    }
                }
            }
        }


        internal static void Serialize(Package package, Texture tex, PackageWriter writer, Image.BufferFileFormat format, bool compress, bool forceLinear)
        {
            // Layout is the forceLinear flag, the anisotropic level, the byte length, then the
            // encoded image bytes.
            writer.Write(forceLinear);
            writer.Write(tex.anisoLevel);

            // Compression, when requested, happens before encoding, so the buffer holds the
            // compressed data in the requested file format.
            Image image = new Image(tex);

            if (compress)
                image.Compress();

            var buffer = image.GetFormattedImage(format);

            // The length precedes the bytes so a reader knows how many bytes belong to this image.
            writer.Write(buffer.Length);
            writer.Write(buffer);
        }

        internal static void Serialize(Package package, Image img, PackageWriter writer, Image.BufferFileFormat format, bool compress, bool forceLinear)
        {
            writer.Write(forceLinear);
            // Writes 1 where the Texture overload writes anisoLevel, so both overloads produce
            // records of the same shape.
            writer.Write(1);

            if (compress)
                img.Compress();

            var buffer = img.GetFormattedImage(format);

            writer.Write(buffer.Length);
            writer.Write(buffer);
        }

        internal static void Serialize(Package package, Mesh mesh, PackageWriter writer)
        {
            // Vertex attribute arrays are written in this fixed order, then the sub-mesh count and
            // one triangle index array per sub-mesh; a mesh with 2 sub-meshes ends with 2 followed
            // by two index arrays.
            writer.Write(mesh.vertices);
            writer.Write(mesh.colors);
            writer.Write(mesh.uv);
            writer.Write(mesh.normals);
            writer.Write(mesh.tangents);
            writer.Write(mesh.boneWeights);
            writer.Write(mesh.bindposes);
      writer.Write(mesh.subMeshCount);
            for (var i = 0; i < mesh.subMeshCount; ++i)
        writer.Write(mesh.GetTriangles(i));
        }

        internal static void Serialize(Package package, GameObject gameObject, PackageWriter writer)
        {
            writer.Write(gameObject.tag);
            writer.Write(gameObject.layer);
            writer.Write(gameObject.activeSelf);

            // The count is written before the components so a reader knows how many component
            // records follow.
            var components = gameObject.GetComponents<Component>();
            writer.Write(components.Length);
            foreach (var c in components)
                Serialize(package, c, writer);
        }

        internal static void Serialize(Package package, Component component, PackageWriter writer)
        {
            // If AssetSerializer.SerializeHeader returns false, no body is written for this
            // component.
            if (AssetSerializer.SerializeHeader(component, writer))
            {
                // Components matching none of these types get a header but no body.
                if (component is Transform)
                    Serialize(package, (component as Transform), writer);
                else if (component is MeshFilter)
                    Serialize(package, (component as MeshFilter), writer);
                else if (component is MeshRenderer)
                    Serialize(package, (component as MeshRenderer), writer);
                else if (component is SkinnedMeshRenderer)
                    Serialize(package, (component as SkinnedMeshRenderer), writer);
                else if (component is Animator)
                    Serialize(package, (component as Animator), writer);
                else if (typeof(MonoBehaviour).IsAssignableFrom(component.GetType()))
                    Serialize(package, (component as MonoBehaviour), writer);
            }
        }

        internal static void Serialize(Package package, MeshFilter meshFilter, PackageWriter writer)
        {
            // The shared mesh is stored as a separate package asset under its own name, and the
            // writer records only the AddAsset result.
            writer.Write(package.AddAsset(meshFilter.sharedMesh.name, meshFilter.sharedMesh, true));
        }

        /// <summary>
        /// Whitelist of the types the writer emits directly. Enums match through IsEnum and
        /// everything else matches by exact type, so long, double[] and arrays of enums are not in
        /// the list.
        /// </summary>
        internal static bool IsUnityType(Type type)
        {
            if (type.IsEnum ||
                type == typeof(bool) ||
                type == typeof(byte) ||
                type == typeof(int) ||
                type == typeof(uint) ||
                type == typeof(ulong) ||
                type == typeof(float) ||
                type == typeof(string) ||

                type == typeof(bool[]) ||
                type == typeof(byte[]) ||
                type == typeof(int[]) ||
                type == typeof(float[]) ||
                type == typeof(string[]) ||

                type == typeof(DateTime) ||

                type == typeof(Package.Asset) ||
                type == typeof(GameObject) ||

                type == typeof(Vector2) ||
                type == typeof(Vector3) ||
                type == typeof(Vector4) ||
                type == typeof(Color) ||
                type == typeof(Matrix4x4) ||
                type == typeof(Quaternion) ||

                type == typeof(Vector2[]) ||
                type == typeof(Vector3[]) ||
                type == typeof(Vector4[]) ||
                type == typeof(Color[]) ||
                type == typeof(Matrix4x4[]) ||
                type == typeof(Quaternion[]))
                return true;

            return false;
        }

        /// <summary>
        /// Arrays recurse on their element type: Vector3[][] goes to Vector3[], then to Vector3,
        /// and returns true. Any other type passes if it is whitelisted or marked [Serializable].
        /// </summary>
        internal static bool IsSerializable(Type type)
        {
            if (type.IsArray)
                return IsSerializable(type.GetElementType());

            return IsUnityType(type) || type.IsSerializable;
        }

        /// <summary>
        /// A field counts as serialized if it is public or carries SerializeField; the attribute
        /// lookup also includes inherited attributes.
        /// </summary>
        internal static bool IsUnitySerialized(FieldInfo field)
        {
            if (field.IsPublic)
                return true;

            if (field.GetCustomAttributes(typeof(SerializeField), true).Length > 0)
                return true;

            return false;
        }

        /// <summary>
        /// A field must not be marked NonSerialized and must be public or carry SerializeField.
        /// Array fields then test their element type through the recursive type check; other fields
        /// test the whitelist or the type's [Serializable] mark.
        /// </summary>
        internal static bool IsSerializable(FieldInfo field)
        {
            if (field.FieldType.IsArray)
                return !field.IsNotSerialized && IsUnitySerialized(field) && IsSerializable(field.FieldType.GetElementType());

            return !field.IsNotSerialized && IsUnitySerialized(field) && (IsUnityType(field.FieldType) || field.FieldType.IsSerializable);
        }

        /// <summary>
        /// The custom handler gets the first chance; the default path runs only when no handler is
        /// set or the handler returns false. Values with no supported branch are logged as errors
        /// and nothing is written for them.
        /// </summary>
        internal static void SerializeSingleObject(Package package, string name, Type type, object value, PackageWriter writer)
        {
            if (!hasCustomSerializer || !customSerializer(package, value, writer))
            {
                // IsAssignableFrom on the declared type sends subclasses of ScriptableObject and
                // GameObject down these branches. Their values become separate assets named by the
                // name argument, so several values can share one name.
                if (typeof(ScriptableObject).IsAssignableFrom(type))
                {
                    var scriptableObject = (ScriptableObject)value;
                    writer.Write(package.AddAsset(name, scriptableObject, true));
                }
                else if (typeof(GameObject).IsAssignableFrom(type))
                {
                    var gameObject = (GameObject)value;
                    writer.Write(package.AddAsset(name, gameObject, true));
                }
                else if (IsUnityType(type))
                {
                    writer.WriteUnityType(value);
                }
                else
                {
                    CODebug.Error(InternalLogChannel.Serialization, "Unsupported type for serialization: "
          + "[" + type.Name + "] " + name);
                }
            }
        }

        internal static void Serialize(Package package, object obj, PackageWriter writer)
        {
      if (!hasCustomSerializer || !customSerializer(package, obj, writer))
      {
        // GetFields on the runtime type returns public and non-public instance fields, but not
        // private fields declared in base classes.
        var fields = obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        var serializedFields = fields.Where(field => IsSerializable(field));

                // The filtered sequence is enumerated twice, once for the count and once in the
                // loop. The count comes first so a reader knows how many field records follow.
                writer.Write(serializedFields.Count());
                foreach (var field in serializedFields)
                {
                    var value = field.GetValue(obj);
                    // Each field gets a header; its value follows only when SerializeHeader
                    // returns true.
                    if (AssetSerializer.SerializeHeader(field.Name, value, writer))
                    {
                        if (field.FieldType.IsArray)
                        {
                            // An array field writes its element count, then each element by
                            // element type; a Vector3[] with 3 items writes 3 followed by three
                            // Vector3 values.
                            var elements = (Array)value;
                            writer.Write(elements.Length);
                            for (var i = 0; i < elements.Length; ++i)
                                SerializeSingleObject(package, field.Name, field.FieldType.GetElementType(), elements.GetValue(i), writer);
                        }
                        else
                        {
                            SerializeSingleObject(package, field.Name, field.FieldType, value, writer);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Uses the same field layout as the plain-object overload but does not consult the custom
        /// handler first. Nested assets are named after the MonoBehaviour's object name rather than
        /// after the field.
        /// </summary>
        internal static void Serialize(Package package, MonoBehaviour monoBehaviour, PackageWriter writer)
        {
            var fields = monoBehaviour.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var serializedFields = fields.Where(field => IsSerializable(field));

            writer.Write(serializedFields.Count());
            foreach (var field in serializedFields)
            {
                var value = field.GetValue(monoBehaviour);
                if (AssetSerializer.SerializeHeader(field.Name, value, writer))
                {
                    if (field.FieldType.IsArray)
                    {
                        var elements = (Array)value;
                        writer.Write(elements.Length);
                        for (var i = 0; i < elements.Length; ++i)
                            SerializeSingleObject(package, monoBehaviour.name, field.FieldType.GetElementType(), elements.GetValue(i), writer);
                    }
                    else
                    {
                        SerializeSingleObject(package, monoBehaviour.name, field.FieldType, value, writer);
                    }

                }

            }
        }

        /// <summary>
        /// Consults the custom handler first, like the plain-object path. Nested assets take the
        /// ScriptableObject's name.
        /// </summary>
        internal static void Serialize(Package package, ScriptableObject scriptableObject, PackageWriter writer)
        {
      if (!hasCustomSerializer || !customSerializer(package, scriptableObject, writer))
      {
        var fields = scriptableObject.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        var serializedFields = fields.Where(field => IsSerializable(field));

                writer.Write(serializedFields.Count());
                foreach (var field in serializedFields)
                {
                    var value = field.GetValue(scriptableObject);
                    if (AssetSerializer.SerializeHeader(field.Name, value, writer))
                    {
                        if (field.FieldType.IsArray)
                        {
                            var elements = (Array)value;
                            writer.Write(elements.Length);
                            for (var i = 0; i < elements.Length; ++i)
                                SerializeSingleObject(package, scriptableObject.name, field.FieldType.GetElementType(), elements.GetValue(i), writer);
                        }
                        else
                        {
                            SerializeSingleObject(package, scriptableObject.name, field.FieldType, value, writer);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Writes the slot count, then one AddAsset result per shared material, each material
        /// stored as its own asset under its name.
        /// </summary>
        internal static void Serialize(Package package, MeshRenderer meshRenderer, PackageWriter writer)
        {
            var materials = meshRenderer.sharedMaterials;
            writer.Write(materials.Length);
            for (var i = 0; i < materials.Length; ++i)
                writer.Write(package.AddAsset(materials[i].name, materials[i], true));
        }

        /// <summary>
        /// Materials come first and the shared mesh reference last, so a reader takes the count,
        /// the material references, then the mesh.
        /// </summary>
        internal static void Serialize(Package package, SkinnedMeshRenderer smr, PackageWriter writer)
        {
            var materials = smr.sharedMaterials;
            writer.Write(materials.Length);
      for (var i = 0; i < materials.Length; ++i)
                writer.Write(package.AddAsset(materials[i].name, materials[i], true));
            
            writer.Write(package.AddAsset(smr.sharedMesh.name, smr.sharedMesh, true));
        }

        internal static void Serialize(Package package, Animator animator, PackageWriter writer)
        {
            writer.Write(animator.applyRootMotion);
            // Enum settings are written as their int values.
            writer.Write((int)animator.updateMode);
            writer.Write((int)animator.cullingMode);
        }

        internal static void Serialize(Package package, Transform transform, PackageWriter writer)
        {
            // Only root transforms are handled; a transform with a parent throws, which aborts the
            // surrounding GameObject serialization.
            if (transform.parent != null)
                throw (new NotImplementedException("Parent serialization is not yet supported"));
            
            // Local position, rotation and scale are written in that order; for a root transform
            // they equal the world values.
            writer.Write(transform.localPosition);
            writer.Write(transform.localRotation);
            writer.Write(transform.localScale);
        }
        #endregion
    }
}

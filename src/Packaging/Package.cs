/*
 * Reads, edits and writes a binary asset container whose layout is a four-character identifier, a
 * format version, a header and an index table followed by the raw asset bytes. ReadIndexTable
 * parses that index into Asset entries that only record where each asset's bytes live: a file on
 * disk, an in-memory array, or an offset and size inside the package's own stream. The AddAsset
 * overloads serialize objects into byte arrays and register them by name and by checksum. Save
 * writes the index and then the bytes in the same dictionary order. Instantiate turns stored bytes
 * back into objects according to their AssetType.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

using ColossalFramework.IO;
using ColossalFramework.Security;
using ColossalFramework.Globalization;
using ColossalFramework.Plugins;
using ColossalFramework.Importers;
using ColossalFramework.PlatformServices;

using System.IO;

using UnityEngine;
using Object = UnityEngine.Object;


namespace ColossalFramework.Packaging
{
    /// <summary>
    /// Packages register themselves with PackageManager on construction unless temporary. Equality
    /// and hashing depend on packageName, so a renamed package must be taken out of any hash-based
    /// collection first, as the packageName setter does.
    /// </summary>
    public class Package : IEnumerable, IEquatable<Package>
    {
        #region Asset type

        /// <summary>
        /// Works as an extensible enum: each value is an object wrapping an int, compared by that
        /// int, and convertible to and from int implicitly. Subclasses add values by declaring
        /// public static AssetType fields, and those fields also supply the names that ToString
        /// returns.
        /// </summary>
        public class AssetType
        {
            /// <summary>
            /// Maps each known value to the name of the static field that declares it. It is filled
            /// only by the static constructor.
            /// </summary>
            private static Dictionary<AssetType, string> sNamesMap = new Dictionary<AssetType, string>();

            /// <summary>
            /// Lookup relies on the value-based Equals and GetHashCode below, so a freshly created
            /// instance with the same int finds the cached name.
            /// </summary>
            private static string GetName(AssetType value)
            {
                string result;
                if (sNamesMap.TryGetValue(value, out result))
                {
                    return result;
                }
                return "Type not found";
            }

            /// <summary>
            /// Reads only fields the given type declares itself, because FlattenHierarchy is not
            /// passed. When two fields hold the same int, the field processed later overwrites the
            /// name of the earlier one.
            /// </summary>
            private static void CacheType(Type type)
            {
                foreach (var assetTypeField in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    // GetValue on a subclass field runs that subclass's static initialization, so
                    // its field values are already built when they are read here.
                    var assetTypeFieldValue = (AssetType)assetTypeField.GetValue(null);
                    if (assetTypeFieldValue != null)
                    {
                        sNamesMap[assetTypeFieldValue] = assetTypeField.Name;
                    }
                    else
                    {
                        // A null value means the field was read before it was assigned, so no name
                        // is recorded for it.
                        Debug.LogError("Type Initialization Exception: UserAssetType initialization order seems incorrect.");
                    }
                }
            }

            /// <summary>
            /// C# runs the static field initializers below before this body, so CacheType on
            /// AssetType already sees Unknown through User assigned. The scan covers only
            /// assemblies loaded at the moment the type is first used. Subclasses in assemblies
            /// loaded later get no names, and ToString returns the fallback text for their values.
            /// </summary>
            static AssetType()
            {
                CacheType(typeof (AssetType));

                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly != null)
                    {
                        Type[] types;
                        try
                        {
                            types = assembly.GetTypes();
                        }
                        catch (ReflectionTypeLoadException ex)
                        {
                            // When some types fail to load, the exception still carries the ones
                            // that loaded, with null in the failed slots; the null check below
                            // skips those.
                            types = ex.Types;
                        }

                        foreach (var type in types)
                        {
                            if (type != null && type.IsClass && !type.IsAbstract && type.IsSubclassOf(typeof (AssetType)))
                            {
                                CacheType(type);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Values 0 to 4 are the Unity object kinds, 50 to 53 raw-data kinds, and 80 and 81
            /// locales. From 100 on are user types, which Instantiate deserializes like Unity
            /// objects.
            /// </summary>
            public static readonly AssetType Unknown = (AssetType)0;
            public static readonly AssetType Object = (AssetType)1;
            public static readonly AssetType Material = (AssetType)2;
            public static readonly AssetType Texture = (AssetType)3;
            public static readonly AssetType StaticMesh = (AssetType)4;
            public static readonly AssetType Text = (AssetType)50;
            public static readonly AssetType Assembly = (AssetType)51;
            public static readonly AssetType Data = (AssetType)52;
            public static readonly AssetType Package = (AssetType)53;
            public static readonly AssetType Locale = (AssetType)80;
            public static readonly AssetType LocaleOverride = (AssetType)81;
            public static readonly AssetType User = (AssetType)100;

            /// <summary>
            /// The numeric value compared, hashed and written to the package file; two instances
            /// with equal m_Value are interchangeable.
            /// </summary>
            public int m_Value;
           

            /// <summary>
            /// Gives subclass instances the Unknown value of 0 unless they change m_Value
            /// afterwards.
            /// </summary>
            protected AssetType()
            {
                m_Value = (int)Unknown;
            }

            private AssetType(int value)
            {
                m_Value = value;
            }

            public override bool Equals(object obj)
            {
                var at = obj as AssetType;
                if (at == null)
                {
                    return false;
                }
                return m_Value.Equals(at.m_Value);
            }

            public override int GetHashCode()
            {
                return m_Value.GetHashCode();
            }

            public override string ToString()
            {
                // Builds a new instance from the int only to use it as a dictionary key. For
                // example, a value of 7 with no field declaring it returns "Type not found".
                return GetName((AssetType)m_Value);
            }

            /// <summary>
            /// The casts to object avoid calling this operator recursively. Two nulls are equal,
            /// one null is unequal, and otherwise only the int values are compared.
            /// </summary>
            public static bool operator == (AssetType a, AssetType b)
            {
                if ((object)a == null && (object)b != null)
                {
                    return false;
                }
                if ((object)a != null && (object)b == null)
                {
                    return false;
                }
                if ((object)a == null && (object)b == null)
                {
                    return true;
                }
                return a.m_Value == b.m_Value;
            }

            public static bool operator != (AssetType a, AssetType b)
            {
                return !(a == b);
            }

            /// <summary>
            /// Every cast from an int creates a new object, which is why comparisons must use ==,
            /// Equals or the int value and not reference identity.
            /// </summary>
            public static implicit operator AssetType(int i)
            {
                return new AssetType(i);
            }

            public static implicit operator int(AssetType i)
            {
                return i.m_Value;
            }

        }

        #endregion

        /// <summary>
        /// Replaced by the name stored in the file when a constructor is given no name; see
        /// ReadIndexTable.
        /// </summary>
        private const string sDefaultPackageName = "Anonymous Package";

        /// <summary>
        /// Written at the start of every saved package and checked by ValidateID before anything
        /// else is read.
        /// </summary>
        private readonly char[] packageIdentifier = { 'C', 'R', 'A', 'P', };
        /// <summary>
        /// The format version Save writes unless preserveVersion asks to keep the version read from
        /// the file.
        /// </summary>
        private readonly ushort formatVersion = 10;

        private string m_PackageName = sDefaultPackageName;
        private string m_PackageAuthor = "";
        private string m_MainAsset = "";

        /// <summary>
        /// Format version read from the file. Below 2, asset type numbers go through
        /// RemapAssetType.
        /// </summary>
        private ushort m_Version;
        /// <summary>
        /// Encodes major, minor and patch as decimal digit groups, as packageVersionStr shows.
        /// </summary>
        private uint m_PackageVersion;

        /// <summary>
        /// Name-to-asset lookup. Its enumeration order is the order Save writes both the index
        /// entries and the data blocks.
        /// </summary>
        private Dictionary<string, Asset> m_IndexTable = new Dictionary<string, Asset>();
        /// <summary>
        /// Checksum-to-asset lookup used by FindByChecksum and InstantiateByChecksum. When two
        /// names share a checksum, the last added wins.
        /// </summary>
        private Dictionary<string, Asset> m_ChecksumTable = new Dictionary<string, Asset>();

        private bool m_Temporary; // prevents index management

        private PackageImplementation m_PackageImplementation; // for in-memory and filestream package

        public ushort version
        {
            get { return m_Version; }
        }

        /// <summary>
        /// The package is removed from PackageManager under its old name and added again after the
        /// change, unless it is temporary. This keeps any name-based bookkeeping and the name-based
        /// hash code consistent.
        /// </summary>
        public string packageName
        {
            get { return m_PackageName; }

            set
            {
                if (!m_Temporary)
                {
                    PackageManager.RemoveFromIndex(this);
                }

                m_PackageName = value;

                if (!m_Temporary)
                {
                    PackageManager.Add(this);
                }
            }
        }

        public string packageAuthor
        {
            get { return m_PackageAuthor; }
            set { m_PackageAuthor = value; }
        }

        public uint packageVersion
        {
            get { return m_PackageVersion; }
        }

        public string packageVersionStr
        {
            // Splits the number into decimal groups: 1020300 gives 1020300/1000000 = 1,
            // 1020300/10000 % 100 = 2 and 1020300/100 % 100 = 3, so "1.2.3". The last two digits
            // are not shown.
            get { return string.Format("{0}.{1}.{2}", packageVersion / 1000000, packageVersion / 10000 % 100, packageVersion / 100 % 100); }
        }

        public string packageMainAsset
        {
            get { return m_MainAsset; }
            set { m_MainAsset = value; }
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerates the Asset values of the index table, not key-value pairs.
            return new Enumerator(this);
        }

        public string packagePath
        {
            get { return m_PackageImplementation.packagePath; }
        }

        public string defaultExtractPath
        {
            get { return m_PackageImplementation.defaultExtractPath; }
        }

        public string defaultSavePath
        {
            get { return m_PackageImplementation.defaultSavePath; }
        }

        #region Constructors

        /// <summary>
        /// Creates an empty package with no backing file. It takes the current format version and
        /// registers with PackageManager at once.
        /// </summary>
        public Package(string name)
        {
            m_PackageImplementation = new FilePackage();
            m_PackageName = name;

            m_Version = formatVersion;

            PackageManager.Add(this);

            CODebugBase<InternalLogChannel>.VerboseLog(InternalLogChannel.Packer, "Package " + this + " created");
        }

        public Package(string name, string path)
            : this(name, path, false)
        {
        }

        /// <summary>
        /// Paths that PackageManager recognises as cloud paths are read fully into memory through
        /// the platform's cloud storage; others are opened as files. Any failure, including an
        /// unrecognised file, is caught and logged. The object is then left partly built and,
        /// because Add comes after ReadIndexTable, unregistered.
        /// </summary>
        public Package(string name, string path, bool temporary)
        {
            try
            {
                m_Temporary = temporary;

                if (PackageManager.IsCloudPath(path))
                {
                    m_PackageImplementation = new MemoryPackage(path, PlatformService.cloud.ReadAllBytes(PackageManager.GetCloudPath(path)));
                }
                else
                {
                    m_PackageImplementation = new FilePackage(path);
                }

                // Set before ReadIndexTable, so a caller-supplied name takes precedence over the
                // name stored in the file.
                if (!string.IsNullOrEmpty(name))
                {
                    m_PackageName = name;
                }

                ReadIndexTable();

                if (!m_Temporary)
                {
                    PackageManager.Add(this);
                }

                CODebugBase<InternalLogChannel>.VerboseLog(InternalLogChannel.Packer, "Package " + this + " created");
            }
            catch (Exception ex)
            {
                CODebugBase<InternalLogChannel>.Error(InternalLogChannel.Packer, "Package '" + name + "' at '" + path + "' failed to load (" + ex + ")");
            }
        }

        /// <summary>
        /// Loads a package from a byte array. m_Temporary is never set here, so this package always
        /// registers with PackageManager.
        /// </summary>
        public Package(string name, byte[] data)
        {
            m_PackageImplementation = new MemoryPackage(data);

            if (!string.IsNullOrEmpty(name))
            {
                m_PackageName = name;
            }

            ReadIndexTable();

            if (!m_Temporary)
            {
                PackageManager.Add(this);
            }

            CODebugBase<InternalLogChannel>.VerboseLog(InternalLogChannel.Packer, "Package " + this + " created");
        }

        /// <summary>
        /// Reads a package nested as an asset inside another package. ReadIndexTable calls this for
        /// every entry of type Package, so nested packages register on their own.
        /// </summary>
        internal Package(string name, Asset packageAsset)
        {
            m_PackageImplementation = new PackagedPackage(packageAsset);

            if (!string.IsNullOrEmpty(name))
            {
                m_PackageName = name;
            }

            ReadIndexTable();

            if (!m_Temporary)
            {
                PackageManager.Add(this);
            }

            CODebugBase<InternalLogChannel>.VerboseLog(InternalLogChannel.Packer, "Package " + this + " created");
        }

        #endregion

        #region Adding assets

        /// <summary>
        /// Assets without a checksum, such as those made by the two-argument Asset constructor, are
        /// rejected with a warning and null. Otherwise the asset is bound to this package, which
        /// also rebuilds its fullName, and is indexed by name and checksum. A name that already
        /// exists is replaced, and the old asset's checksum entry is dropped first so the checksum
        /// table holds no stale entry.
        /// </summary>
        public Asset AddAsset(Asset assetInfo)
        {
            if (assetInfo.checksum == null)
            {
                CODebugBase<InternalLogChannel>.Warn(InternalLogChannel.Packer, "Asset " + assetInfo + " is transient and can not added to package " + this);
                return null;
            }

            CODebugBase<InternalLogChannel>.VerboseLog(InternalLogChannel.Packer, "Asset " + assetInfo + " added to package " + this);

            assetInfo.package = this;

            Asset existingAsset;
            if (m_IndexTable.TryGetValue(assetInfo.name, out existingAsset))
            {
                CODebugBase<InternalLogChannel>.VerboseLog(InternalLogChannel.Packer, "Asset " + assetInfo + " replaced " + existingAsset + " in package " + this);

                m_ChecksumTable.Remove(existingAsset.checksum);

                m_IndexTable[assetInfo.name] = assetInfo;
                m_ChecksumTable[assetInfo.checksum] = assetInfo;
            }
            else
            {
                m_IndexTable.Add(assetInfo.name, assetInfo);
                m_ChecksumTable[assetInfo.checksum] = assetInfo;
            }

            return assetInfo;
        }

        public Asset AddAsset(string name, Package package, bool uniqueName = false)
        {
            // Saving the nested package disposes its BinaryWriter and so closes the MemoryStream.
            // ToArray still returns the written bytes from a closed MemoryStream, so the nested
            // package becomes a single Package-typed asset.
            using (MemoryStream stream = new MemoryStream())
            {
                package.Save(null, stream, false);
                return AddAsset(new Asset(name, stream.ToArray(), AssetType.Package, uniqueName));
            }
        }

        public Asset AddAsset(string name, Locale locale, bool uniqueName = false, bool localeOverride = false)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // The number passed is the DataSerializer format version used for Locale data;
                // Instantiate reads these bytes back with DataSerializer.Deserialize.
                DataSerializer.Serialize(stream, DataSerializer.Mode.Memory, 3u, locale);
                return AddAsset(new Asset(name, stream.ToArray(), localeOverride ? AssetType.LocaleOverride : AssetType.Locale, uniqueName));
            }
        }

        /// <summary>
        /// The file's bytes are not read now; the asset keeps the path, and Save and GetStream read
        /// the file when needed. The checksum is computed from the path at construction.
        /// </summary>
        public Asset AddFileAsset(string name, string pathOnDisk, AssetType type, bool uniqueName = false)
        {
            return AddAsset(new Asset(name, pathOnDisk, type, uniqueName));
        }

        public Asset AddAsset(string name, byte[] assetData)
        {
            // Stored as Unknown, which Instantiate refuses, so such bytes can only be read back
            // through GetStream, data or Extract.
            return AddAsset(new Asset(name, assetData, AssetType.Unknown, false));
        }

        public Asset AddAsset(string name, byte[] assetData, AssetType type, bool uniqueName = false)
        {
            return AddAsset(new Asset(name, assetData, type, uniqueName));
        }

        /// <summary>
        /// Each typed overload follows the same pattern: a header first, and only if
        /// SerializeHeader returns true the body through PackageSerializer. The combined bytes
        /// become the asset. When the header is refused, nothing is added and null is returned.
        /// </summary>
        public Asset AddAsset(string name, object assetData, AssetType type, bool uniqueName = false)
        {
            using (var memoryStream = new MemoryStream())
            using (var writer = new PackageWriter(memoryStream))
            {
                if (AssetSerializer.SerializeHeader(name, assetData, writer))
                {
                    PackageSerializer.Serialize(this, assetData, writer);
                    return AddAsset(new Asset(name, memoryStream.ToArray(), type, uniqueName));
                }
            }
            return null;
        }

        public Asset AddAsset(string name, Texture tex, bool uniqueName = false)
        {
            // Defaults to DDS with compression and without forced linear colour space.
            return AddAsset(name, tex, uniqueName, Image.BufferFileFormat.DDS, true, false);
        }

        public Asset AddAsset(string name, Texture tex, bool uniqueName, Image.BufferFileFormat format, bool compress, bool forceLinear)
        {
            using (var memoryStream = new MemoryStream())
            using (var writer = new PackageWriter(memoryStream))
            {
                if (AssetSerializer.SerializeHeader(name, tex, writer))
                {
                    PackageSerializer.Serialize(this, tex, writer, format, compress, forceLinear);
                    return AddAsset(new Asset(name, memoryStream.ToArray(), AssetType.Texture, uniqueName));
                }
            }
            return null;
        }

        public Asset AddAsset(string name, Image img, bool uniqueName, Image.BufferFileFormat format, bool compress, bool forceLinear)
        {
            using (var memoryStream = new MemoryStream())
            using (var writer = new PackageWriter(memoryStream))
            {
                if (AssetSerializer.SerializeHeader(name, img, writer))
                {
                    PackageSerializer.Serialize(this, img, writer, format, compress, forceLinear);
                    return AddAsset(new Asset(name, memoryStream.ToArray(), AssetType.Texture, uniqueName));
                }
            }
            return null;
        }

        public Asset AddAsset(string name, Material material, bool uniqueName = false)
        {
            using (var memoryStream = new MemoryStream())
            using (var writer = new PackageWriter(memoryStream))
            {
                if (AssetSerializer.SerializeHeader(name, material, writer))
                {
                    PackageSerializer.Serialize(this, material, writer);
                    return AddAsset(new Asset(name, memoryStream.ToArray(), AssetType.Material, uniqueName));
                }
            }
            return null;
        }

        public Asset AddAsset(string name, Component component, bool uniqueName = false)
        {
            using (var memoryStream = new MemoryStream())
            using (var writer = new PackageWriter(memoryStream))
            {
                if (AssetSerializer.SerializeHeader(name, component, writer))
                {
                    PackageSerializer.Serialize(this, component, writer);
                    // Components, GameObjects and ScriptableObjects are all stored as Object, so
                    // they all go back through PackageDeserializer in Instantiate.
                    return AddAsset(new Asset(name, memoryStream.ToArray(), AssetType.Object, uniqueName));
                }
            }
            return null;
        }

        public Asset AddAsset(string name, Mesh mesh, bool uniqueName = false)
        {
            using (var memoryStream = new MemoryStream())
            using (var writer = new PackageWriter(memoryStream))
            {
                if (AssetSerializer.SerializeHeader(name, mesh, writer))
                {
                    PackageSerializer.Serialize(this, mesh, writer);
                    return AddAsset(new Asset(name, memoryStream.ToArray(), AssetType.StaticMesh, uniqueName));
                }
            }
            return null;
        }

        public Asset AddAsset(string name, GameObject go, bool uniqueName = false)
        {
            using (var memoryStream = new MemoryStream())
            using (var writer = new PackageWriter(memoryStream))
            {
                if (AssetSerializer.SerializeHeader(name, go, writer))
                {
                    PackageSerializer.Serialize(this, go, writer);
                    return AddAsset(new Asset(name, memoryStream.ToArray(), AssetType.Object, uniqueName));
                }
            }
            return null;
        }

        public Asset AddAsset(string name, ScriptableObject so, bool uniqueName = false)
        {
            using (var memoryStream = new MemoryStream())
            using (var writer = new PackageWriter(memoryStream))
            {
                if (AssetSerializer.SerializeHeader(name, so, writer))
                {
                    PackageSerializer.Serialize(this, so, writer);
                    return AddAsset(new Asset(name, memoryStream.ToArray(), AssetType.Object, uniqueName));
                }
            }
            return null;
        }
        #endregion

        #region Retrieve assets

        /// <summary>
        /// Bounds of the Unity object range used in Instantiate: Object (1) to StaticMesh (4)
        /// inclusive.
        /// </summary>
        public static readonly AssetType UnityTypeStart = AssetType.Object;
        public static readonly AssetType UnityTypeEnd = AssetType.StaticMesh;

        /// <summary>
        /// Lets serialized data refer to other assets by checksum rather than by name; returns null
        /// when the checksum is unknown.
        /// </summary>
        internal object InstantiateByChecksum(string checksum)
        {
            Asset assetInfo;
            if (m_ChecksumTable.TryGetValue(checksum, out assetInfo))
            {
                return Instantiate(assetInfo);
            }
            return null;
        }

        public object Instantiate(string assetName)
        {
            Asset assetInfo;
            if (m_IndexTable.TryGetValue(assetName, out assetInfo))
            {
                return Instantiate(assetInfo);
            }
            return null;
        }

        public Asset Find(string assetName)
        {
            Asset assetInfo;
            if (m_IndexTable.TryGetValue(assetName, out assetInfo))
            {
                return assetInfo;
            }
            return null;
        }

        public Asset FindByChecksum(string checksum)
        {
            Asset assetInfo;
            if (m_ChecksumTable.TryGetValue(checksum, out assetInfo))
            {
                return assetInfo;
            }
            return null;
        }

        /// <summary>
        /// Returns null both when the name is unknown and when the object is not of type T.
        /// </summary>
        public T Instantiate<T>(string assetName) where T : Object
        {
            return Instantiate(assetName) as T;
        }

        /// <summary>
        /// Disposing the reader also disposes the stream passed in.
        /// </summary>
        private object DeserializeAsset(Stream stream)
        {
            using (var reader = new PackageReader(stream))
            {
                return PackageDeserializer.Deserialize(this, reader);
            }
        }

        /// <summary>
        /// The comparisons convert AssetType to int. Types 1 to 4 and 100 upwards go through
        /// PackageDeserializer, 80 and 81 are read as Locale, and every other type throws. For
        /// example, a Data asset (52) or an Unknown asset (0) cannot be instantiated and must be
        /// read as raw bytes.
        /// </summary>
        private object Instantiate(Asset info)
        {
            object result;
            if (info.type >= UnityTypeStart && info.type <= UnityTypeEnd || info.type >= AssetType.User)
            {
                using (var stream = info.GetStream())
                {
                    result = DeserializeAsset(stream);
                }
            }
            else if (info.type == AssetType.Locale || info.type == AssetType.LocaleOverride)
            {
                using (var stream = info.GetStream())
                {
                    result = DataSerializer.Deserialize<Locale>(stream, DataSerializer.Mode.Memory);
                }
            }
            else
            {
                throw new InvalidOperationException("Cannot instantiate assets of type " + info.type + " - " + info);
            }
            return result;
        }

        #endregion

        #region File I/O

        /// <summary>
        /// Loads an asset's bytes into memory once; an asset that already has data is left
        /// unchanged. The file on disk takes precedence over the package stream. An asset with
        /// neither a file nor a positive offset stays without data.
        /// </summary>
        private void CacheAsset(Asset info)
        {
            if (info.data == null)
            {
                CODebugBase<InternalLogChannel>.VerboseLog(InternalLogChannel.Packer, "Caching asset " + info + " from package " + this);

                if (info.pathOnDisk != null && File.Exists(info.pathOnDisk))
                {
                    info.data = File.ReadAllBytes(info.pathOnDisk);
                }
                else if (info.offset != -1 && info.offset > 0)
                {
                    using (var stream = m_PackageImplementation.GetStream())
                    {
                        // Offsets stored in Asset are absolute positions in the package stream,
                        // because ReadIndexTable already added both data offsets.
                        stream.Position = info.offset;
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            info.data = reader.ReadBytes(info.size);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the asset's bytes without caching them. The precedence is disk file, then
        /// in-memory data, then the package stream, or null when none applies.
        /// </summary>
        private byte[] GetAsset(Asset info)
        {
            CODebugBase<InternalLogChannel>.Log(InternalLogChannel.Packer, "Getting asset " + info + " from package " + this);

            if (info.pathOnDisk != null && File.Exists(info.pathOnDisk))
            {
                return File.ReadAllBytes(info.pathOnDisk);
            }
            else if (info.data != null)
            {
                return info.data;
            }
            else if (info.offset != -1 && info.offset > 0)
            {
                using (var stream = m_PackageImplementation.GetStream())
                {
                    stream.Position = info.offset;
                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        return reader.ReadBytes(info.size);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Converts type numbers from files older than format version 2, where Text, Assembly, Data
        /// and Package were 5 to 8, into their current values 50 to 53. Other numbers pass through
        /// unchanged.
        /// </summary>
        private AssetType RemapAssetType(AssetType type)
        {
            switch ((int)type)
            {
                case 5:
                    return AssetType.Text;
                case 6:
                    return AssetType.Assembly;
                case 7:
                    return AssetType.Data;
                case 8:
                    return AssetType.Package;
                default:
                    return type;
            }
        }

        /// <summary>
        /// Reads the header in this fixed order: identifier, ushort version, name, author, uint
        /// package version, main asset name, int entry count and long data offset. Then each entry
        /// is read as name, checksum, int type, long offset and long size. Save writes exactly the
        /// same order, so a change to one must be made in the other.
        /// </summary>
        protected void ReadIndexTable()
        {
            CODebugBase<InternalLogChannel>.VerboseLog(InternalLogChannel.Packer, "Reading index table for package " + this);

            using (var stream = m_PackageImplementation.GetStream())
            using (BinaryReader reader = new BinaryReader(stream))
            {
                if (ValidateID(reader.ReadChars(packageIdentifier.Length)))
                {
                    m_Version = reader.ReadUInt16();

                    var readPackageName = reader.ReadString();
                    // The stored name is used only when no name was supplied, that is, when the
                    // field is empty or still the default.
                    if (string.IsNullOrEmpty(m_PackageName) || m_PackageName == sDefaultPackageName)
                    {
                        m_PackageName = readPackageName;
                    }

                    var readPackageAuthor = reader.ReadString();
                    // Only a non-empty author string is passed to SimpleAES, which is the
                    // counterpart of the Encrypt call in Save.
                    if(readPackageAuthor != "")
                    {
                        SimpleAES oAes = new SimpleAES();
                        m_PackageAuthor = oAes.Decrypt(readPackageAuthor);
                    }
                    else
                    {
                        m_PackageAuthor = readPackageAuthor;
                    }
                    m_PackageVersion = reader.ReadUInt32();

                    m_MainAsset = reader.ReadString();

                    var entryCount = reader.ReadInt32();
                    var dataOffset = reader.ReadInt64();
                    for (var i = 0; i < entryCount; i++)
                    {
                        var assetName = reader.ReadString();
                        var checksum = reader.ReadString();
                        var assetType = (AssetType)reader.ReadInt32();
                        if (version < 2)
                        {
                            assetType = RemapAssetType(assetType);
                        }
                        
                        // The stored offset is relative to the start of the data block. Adding the
                        // header's data offset and the implementation's own base offset gives an
                        // absolute stream position. For example, a relative offset of 0 with a
                        // data offset of 300 and a base of 0 gives 300.
                        var offset = reader.ReadInt64() + dataOffset + m_PackageImplementation.dataOffset;
                        // Sizes are stored as 64-bit values but kept as int, which limits a single
                        // asset to int range.
                        var size = (int)reader.ReadInt64();

                        var assetInfo = new Asset(assetName, offset, size, checksum, assetType, false);
                        // Goes through the same duplicate-name replacement as assets added in
                        // code, so a repeated name in the index keeps the later entry.
                        AddAsset(assetInfo);

                        CODebugBase<InternalLogChannel>.VerboseLog(InternalLogChannel.Packer, "    Index Read " + assetInfo + " from package " + this);

                        if (assetInfo.type == AssetType.Package)
                        {
                            // The new package is not stored here; it stays reachable only through
                            // its registration in PackageManager.
                            new Package(assetName, assetInfo);
                        }
                    }
                }
                else
                {
                    throw new BadImageFormatException("Package is not recognized");
                }
            }
        }

        /// <summary>
        /// Compares only the first four characters against the identifier.
        /// </summary>
        private bool ValidateID(char[] id)
        {
            for (var i = 0; i < 4; i++)
            {
                if (id[i] != packageIdentifier[i])
                {
                    return false;
                }
            }
            CODebugBase<InternalLogChannel>.VerboseLog(InternalLogChannel.Packer, "'C' 'R' 'A' 'P' successfully identified");
            
            return true;
        }

        #endregion

        #region Extract & Save

        public void Extract()
        {
            Extract(defaultExtractPath);
        }

        /// <summary>
        /// Writes every asset into the folder, named after the asset and its type name; asset "Foo"
        /// of type Texture becomes "Foo_TTexture". Names that resolve outside the folder, for
        /// instance through ".." segments or rooted paths, are skipped with a warning.
        /// </summary>
        public void Extract(string extractPath)
        {
            CODebugBase<InternalLogChannel>.Log(InternalLogChannel.Packer, "Extracting package " + this + " to " + extractPath);
            Directory.CreateDirectory(extractPath);
            foreach (var asset in m_IndexTable.Values)
            {
                var targetPath = Path.Combine(extractPath, asset.name) + "_T" + asset.type;
                if (!IsInsideFolder(extractPath, targetPath))
                {
                    CODebugBase<InternalLogChannel>.Warn(InternalLogChannel.Packer, "Asset " + asset + " from package " + this + " resolves outside of " + extractPath + " and was not extracted");
                    continue;
                }
                File.WriteAllBytes(PathUtils.MakeUniquePath(targetPath), GetAsset(asset));
            }
        }

        /// <summary>
        /// A separator is appended to the root so that a sibling folder sharing a prefix does not
        /// count as inside. With folder "out", a target under "outside" fails the StartsWith test
        /// because the root ends in "out" plus a separator. The comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            var root = Path.GetFullPath(folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        public void Save(bool preserveVersion = false)
        {
            Save(defaultSavePath, preserveVersion);
        }

        /// <summary>
        /// Writes a copy under another name and path. Unlike Save(path), it does not call OnSave on
        /// the implementation.
        /// </summary>
        public void Deploy(string newName, string path, bool preserveVersion = false)
        {
            CODebugBase<InternalLogChannel>.Log(InternalLogChannel.Packer, "Deploying package to " + path);

            using (var ss = new SafeFileStream(path))
            {
                Save(newName, ss, preserveVersion);
            }
        }

        /// <summary>
        /// Scratch buffer shared by all instances, used only to count encoded bytes in
        /// CalculateStringLength.
        /// </summary>
        private static byte[] strBuf = new byte[512];
        /// <summary>
        /// The chunk size in characters for which the worst-case UTF-8 output still fits in the
        /// 512-byte buffer.
        /// </summary>
        private static int maxCharsPerRound = 512 / Encoding.UTF8.GetMaxByteCount(1);

        /// <summary>
        /// Counts the bytes of BinaryWriter's 7-bit length prefix: one byte per started group of 7
        /// bits. For example, 100 needs 1 byte, while 300 needs 2 because 300 &gt;= 128 and 300
        /// &gt;&gt; 7 = 2.
        /// </summary>
        private int Calculate7BitEncodingIntSize(int value)
        {
            var length = 1;
            var remaining = (uint)value;
            while (remaining >= 128u)
            {
                length++;
                remaining >>= 7;
            }
            return length;
        }

        /// <summary>
        /// Predicts the bytes BinaryWriter.Write(string) produces, which is the length prefix plus
        /// the UTF-8 bytes. The string is encoded in chunks so each fits the shared buffer. A null
        /// string makes GetByteCount throw, so every asset written needs a name and a checksum.
        /// </summary>
        private int CalculateStringLength(string value)
        {
            var length = 0;
            length += Calculate7BitEncodingIntSize(Encoding.UTF8.GetByteCount(value));
            var charIndex = 0;
            var charsLeft = value.Length;
            while (charsLeft > 0)
            {
                var charCount = (charsLeft <= maxCharsPerRound) ? charsLeft : maxCharsPerRound;
                length += Encoding.UTF8.GetBytes(value, charIndex, charCount, strBuf, 0);
                charIndex += charCount;
                charsLeft -= charCount;
            }
            return length;
        }

        /// <summary>
        /// Called right after the entry count is written, so the stream's position is the start of
        /// the data-offset field. Adding that field's 8 bytes and every index entry gives the
        /// absolute position where asset bytes begin. An entry with a 4-character ASCII name and a
        /// 32-character checksum adds 5 + 33 + 20 = 58 bytes.
        /// </summary>
        private long CalculateDataStartOffset(Stream stream)
        {
            var streamOffset = stream.Position;
            streamOffset += 8; // dataOffset
            foreach (var asset in m_IndexTable.Values)
            {
                streamOffset += CalculateStringLength(asset.name);
                streamOffset += CalculateStringLength(asset.checksum);

                streamOffset += 4; // type
                streamOffset += 8; // offset
                streamOffset += 8; // size
            }

            return streamOffset;
        }

        private void Save(string nameOverride, Stream stream, bool preserveVersion = false)
        {
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(packageIdentifier);

                // With preserveVersion the version read from the file is written back, otherwise
                // the current format version.
                writer.Write(preserveVersion ? version : formatVersion);

                writer.Write(string.IsNullOrEmpty(nameOverride) ? packageName : nameOverride);


                if (packageAuthor != "")
                {
                    SimpleAES oAes = new SimpleAES();
                    writer.Write(oAes.Encrypt(packageAuthor));
                }
                else
                {
                    writer.Write(packageAuthor);
                }

                writer.Write(packageVersion);

                writer.Write(packageMainAsset);

                writer.Write(m_IndexTable.Values.Count);

                // Must come after everything before it is written and before the index entries,
                // because it takes the stream's current position as its starting point.
                var dataStartOffset = CalculateDataStartOffset(stream);

                writer.Write(dataStartOffset);

                var offset = (long) 0;
                // Sizes are chosen with the same precedence as GetStream and the data loop below:
                // disk file, then in-memory data, then package stream. This way each recorded size
                // matches the bytes actually written. An asset with no source gets size 0 and
                // writes nothing.
                foreach (var asset in m_IndexTable.Values)
                {
                    CODebugBase<InternalLogChannel>.VerboseLog(InternalLogChannel.Packer, "Writing " + asset + " to " + this);

                    writer.Write(asset.name);
                    writer.Write(asset.checksum);
                    writer.Write((int) asset.type);

                    long size = 0;
                    if (asset.pathOnDisk != null && File.Exists(asset.pathOnDisk))
                    {
                        size = new FileInfo(asset.pathOnDisk).Length;
                    }
                    else if (asset.data != null)
                    {
                        size = asset.data.Length;
                    }
                    else if (asset.offset != -1 && asset.offset > 0)
                    {
                        size = asset.size;
                    }

                    // Offsets are relative to the data block and grow as a running total of sizes.
                    // Assets of 10 and 20 bytes get offsets 0 and 10.
                    writer.Write(offset);
                    writer.Write(size);

                    offset += size;
                }

                // Iterates the same dictionary, unchanged since the index loop, so the data blocks
                // appear in the order the offsets assume.
                foreach (var asset in m_IndexTable.Values)
                {
                    if (asset.pathOnDisk != null && File.Exists(asset.pathOnDisk))
                    {
                        using (var assetStream = asset.GetStream())
                        {
                            // Copies the file straight into the underlying stream. Other branches
                            // write through the BinaryWriter to the same stream.
                            assetStream.CopyTo(stream);
                        }
                    }
                    else if (asset.data != null)
                    {
                        writer.Write(asset.data);
                    }
                    else if (asset.offset != -1 && asset.offset > 0)
                    {
                        using (var assetStream = asset.GetStream())
                        {
                            // A package-backed asset's stream is the whole package stream
                            // positioned at the asset, so exactly size bytes are read to avoid
                            // copying what follows.
                            writer.Write(new BinaryReader(assetStream).ReadBytes(asset.size));
                        }
                    }
                }
            }
        }

        public void Save(string path, bool preserveVersion = false)
        {
            CODebugBase<InternalLogChannel>.Log(InternalLogChannel.Packer, "Saving package " + this);

            using (var ss = new SafeFileStream(path))
            {
                // Lets the implementation react to the new location before the bytes are written.
                m_PackageImplementation.OnSave(path);
                Save(null, ss, preserveVersion);
            }
        }

        public void SaveToCloud(string path, bool preserveVersion = false)
        {
            CODebugBase<InternalLogChannel>.Log(InternalLogChannel.Packer, "Saving package to cloud " + this);
            
            using (var ss = new CloudStream(path, FileAccess.Write))
            {
                // The cloud identifier prefix marks the path as a cloud path for the
                // implementation, matching what PackageManager.IsCloudPath recognises when
                // loading.
                m_PackageImplementation.OnSave(PackageManager.kCloudIdentifier + path);
                Save(null, ss, preserveVersion);
            }
        }

        #endregion

        #region Equality definition

        public static bool operator ==(Package x, Package y)
        {
            if (ReferenceEquals(x, null))
            {
                return ReferenceEquals(y, null);
            }
            return x.Equals(y);
        }

        public static bool operator !=(Package x, Package y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Casts directly, so an object of another type throws InvalidCastException rather than
        /// returning false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals((Package)obj);
        }

        public bool Equals(Package obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }
            // Two distinct instances are equal when both name and path match. The hash code uses
            // the name alone, which keeps equal packages in the same bucket.
            return ReferenceEquals(obj, this) || (obj.packageName == packageName && obj.packagePath == packagePath);
        }

        public override int GetHashCode()
        {
            return packageName.GetHashCode();
        }

        #endregion

        #region Handy extensions
        
        public override string ToString()
        {
            return string.Format("'{0}' [{1}{2}]", packageName, m_PackageImplementation.ToString(), m_Temporary ? " - Temporary" : string.Empty);
        }

        /// <summary>
        /// Lazy, so the index table must not change while the result is enumerated. An asset is
        /// yielded once for every matching entry in p, so a type passed twice yields its assets
        /// twice.
        /// </summary>
        public IEnumerable<Asset> FilterAssets(params AssetType[] p)
        {
            foreach (var kvp in m_IndexTable)
            {
                var asset = kvp.Value;
                for (var i = 0; i < p.Length; i ++)
                {
                    if (asset.type == p[i])
                    {
                        yield return asset;
                    }
                }
            }
        }

        /// <summary>
        /// Treats a purely numeric package name as a workshop item id. The id counts only when the
        /// workshop reports a non-empty install path for it. A name like "123456" can return that
        /// id, while "My Pack" always gives invalid.
        /// </summary>
        public PublishedFileId GetPublishedFileID()
        {
            ulong id;
            if (ulong.TryParse(packageName, out id))
            {
                var fileID = new PublishedFileId(id);
                if (!String.IsNullOrEmpty(PlatformService.workshop.GetSubscribedItemPath(fileID)))
                {
                    return fileID;
                }
            }
            return PublishedFileId.invalid;
        }

        /// <summary>
        /// Same check as the instance method, but a null package gives invalid instead of throwing.
        /// </summary>
        public static PublishedFileId GetPublishedFileID(Package p)
        {
            ulong id;
            if (p != null && ulong.TryParse(p.packageName, out id))
            {
                var fileID = new PublishedFileId(id);
                if (!String.IsNullOrEmpty(PlatformService.workshop.GetSubscribedItemPath(fileID)))
                {
                    return fileID;
                }
            }
            return PublishedFileId.invalid;
        }
        #endregion

        #region class Enumerator
        /// <summary>
        /// Returned through IEnumerator, so it is boxed and its wrapped dictionary enumerator keeps
        /// its position inside that box.
        /// </summary>
        private struct Enumerator : IEnumerator, IDisposable
        {
            private Package m_Outer;
            private Dictionary<string, Asset>.Enumerator m_OuterEnumerator;

            internal Enumerator(Package outer)
            {
                m_Outer = outer;
                m_OuterEnumerator = outer.m_IndexTable.GetEnumerator();
            }

            public object Current
            {
                get { return m_OuterEnumerator.Current.Value; }
            }

            public bool MoveNext()
            {
                return m_OuterEnumerator.MoveNext();
            }

            /// <summary>
            /// Restarts by taking a fresh dictionary enumerator rather than rewinding the old one.
            /// </summary>
            public void Reset()
            {
                m_OuterEnumerator = m_Outer.m_IndexTable.GetEnumerator();
            }

            public void Dispose()
            {
                m_Outer = null;
            }
        }
        #endregion

        #region class Asset
        /// <summary>
        /// Describes one stored asset and where its bytes come from. Offsets and sizes of -1 mean
        /// the asset is not backed by a package stream. Equality and hashing use only the checksum,
        /// so two assets with the same bytes compare equal even under different names.
        /// </summary>
        public class Asset
        {
            private Package m_Package;

            private string m_AssetName;
            private string m_FullName;

            private AssetType m_AssetType;

            private long m_AssetOffset;
            private int m_AssetSize;

            private string m_AssetPathOnDisk;
            private byte[] m_AssetData;

            private string m_Checksum;

            /// <summary>
            /// Leaves the checksum null, which AddAsset rejects as transient, and the type Unknown.
            /// </summary>
            public Asset(string name, string pathOnDisk)
            {
                m_FullName = name;
                m_AssetName = name;
                m_AssetPathOnDisk = pathOnDisk;

                m_Checksum = null;
                m_AssetType = AssetType.Unknown;
                m_AssetOffset = -1;
                m_AssetSize = -1;
                m_AssetData = null;
            }

            public Asset(string name, string pathOnDisk, AssetType type, bool uniqueName)
            {
                m_FullName = name;
                m_AssetName = name;
                m_AssetPathOnDisk = pathOnDisk;

                // The checksum is computed before UniqueName runs, because the unique suffix is
                // made from it.
                m_Checksum = SecurityHelper.CalculateChecksum(m_AssetPathOnDisk);
                if (uniqueName)
                {
                    UniqueName();
                }

                m_AssetType = type;
                m_AssetOffset = -1;
                m_AssetSize = -1;
                m_AssetData = null;
            }

            public Asset(string name, byte[] assetData, AssetType type, bool uniqueName)
            {
                m_FullName = name;
                m_AssetName = name;
                m_AssetData = assetData;

                m_Checksum = SecurityHelper.CalculateChecksum(assetData);
                if (uniqueName)
                {
                    UniqueName();
                }

                m_AssetType = type;
                m_AssetOffset = -1;
                m_AssetSize = -1;
                m_AssetPathOnDisk = null;
            }

            /// <summary>
            /// Used by ReadIndexTable. The checksum is taken from the file as stored rather than
            /// recomputed.
            /// </summary>
            public Asset(string name, long offset, int size, string checksum, AssetType type, bool uniqueName)
            {
                m_FullName = name;
                m_AssetName = name;
                m_AssetOffset = offset;
                m_Checksum = checksum;
                if (uniqueName)
                {
                    UniqueName();
                }

                m_AssetSize = size;
                m_AssetType = type;
                m_AssetData = null;
                m_AssetPathOnDisk = null;
            }

            /// <summary>
            /// Stored per checksum in PackageManager's asset-state settings file under the key
            /// checksum plus ".enabled". Without such a file, the getter returns PackageManager's
            /// default and the setter does nothing. Assets with equal checksums therefore share one
            /// setting.
            /// </summary>
            public bool isEnabled
            {
                get
                {
                    bool bDefaultEnabled = PackageManager.GetEnabledDefault(this);
                    if (!String.IsNullOrEmpty(PackageManager.assetStateSettingsFile))
                    {
                        SavedBool sb = new SavedBool(this.checksum + ".enabled", PackageManager.assetStateSettingsFile, bDefaultEnabled);
                        return sb.value;
                    }
                    return bDefaultEnabled;
                }
                set
                {
                    if (!String.IsNullOrEmpty(PackageManager.assetStateSettingsFile))
                    {
                        bool bDefaultEnabled = PackageManager.GetEnabledDefault(this);
                        SavedBool sb = new SavedBool(this.checksum + ".enabled", PackageManager.assetStateSettingsFile, bDefaultEnabled);
                        sb.value = value;
                    }
                }
            }

            /// <summary>
            /// Same per-checksum storage, under the ".author" key; the default is an empty string.
            /// </summary>
            public string authorName
            {
                get
                {
                    string default_author = String.Empty;
                    if (!String.IsNullOrEmpty(PackageManager.assetStateSettingsFile))
                    {
                        SavedString author = new SavedString(this.checksum + ".author", PackageManager.assetStateSettingsFile, default_author);
                        return author.value;
                    }
                    return default_author;
                }
                set
                {
                    if (!String.IsNullOrEmpty(PackageManager.assetStateSettingsFile))
                    {
                        string default_author = String.Empty;
                        SavedString author = new SavedString(this.checksum + ".author", PackageManager.assetStateSettingsFile, default_author);
                        author.value = value;
                    }
                }
            }

            /// <summary>
            /// Kept as a string setting and parsed on read, so a missing or non-numeric value gives
            /// 0.
            /// </summary>
            public ulong authorID
            {
                get
                {
                    ulong default_ulong = 0;
                    if (!String.IsNullOrEmpty(PackageManager.assetStateSettingsFile))
                    {
                        SavedString authorID = new SavedString(this.checksum + ".authorID", PackageManager.assetStateSettingsFile, default_ulong.ToString());
                        ulong ret_ulong;
                        if (ulong.TryParse(authorID.value, out ret_ulong))
                            return ret_ulong;
                    }
                    return default_ulong;
                }
                set
                {
                    if (!String.IsNullOrEmpty(PackageManager.assetStateSettingsFile))
                    {
                        ulong default_ulong = 0;
                        SavedString authorID = new SavedString(this.checksum + ".authorID", PackageManager.assetStateSettingsFile, default_ulong.ToString());
                        authorID.value = value.ToString();
                    }
                }
            }

            /// <summary>
            /// DateTime.MinValue stands for "not recorded", both when no settings file exists and
            /// when the key is absent.
            /// </summary>
            public DateTime updateTime
            {
                get
                {
                    DateTime notFound = DateTime.MinValue;
                    if (!String.IsNullOrEmpty(PackageManager.assetStateSettingsFile))
                    {
                        SavedDateTime dt = new SavedDateTime(this.checksum + ".update", PackageManager.assetStateSettingsFile, notFound);
                        return dt.value;
                    }
                    return notFound;
                }
                set
                {
                    if (!String.IsNullOrEmpty(PackageManager.assetStateSettingsFile))
                    {
                        DateTime notFound = DateTime.MinValue;
                        SavedDateTime dt = new SavedDateTime(this.checksum + ".update", PackageManager.assetStateSettingsFile, notFound);
                        dt.value = value;
                    }
                }
            }

            /// <summary>
            /// Stored separately from updateTime under the ".timestamp" key, with the same MinValue
            /// default.
            /// </summary>
            public DateTime dataTimestamp
            {
                get
                {
                    DateTime notFound = DateTime.MinValue;
                    if (!String.IsNullOrEmpty(PackageManager.assetStateSettingsFile))
                    {
                        SavedDateTime ts = new SavedDateTime(this.checksum + ".timestamp", PackageManager.assetStateSettingsFile, notFound);
                        return ts.value;
                    }
                    return notFound;
                }
                set
                {
                    if (!String.IsNullOrEmpty(PackageManager.assetStateSettingsFile))
                    {
                        DateTime notFound = DateTime.MinValue;
                        SavedDateTime ts = new SavedDateTime(this.checksum + ".timestamp", PackageManager.assetStateSettingsFile, notFound);
                        ts.value = value;
                    }
                }
            }

            /// <summary>
            /// True only when the owning package's name passes the workshop id check in
            /// GetPublishedFileID.
            /// </summary>
            public bool isWorkshopAsset
            {
                get
                {
                    return ( package != null && package.GetPublishedFileID() != PublishedFileId.invalid );
                }
            }

            /// <summary>
            /// Uses the owning package's path, so it depends on how that package was opened or last
            /// saved.
            /// </summary>
            public bool isCloudAsset
            {
                get
                {
                    return ( package != null && PackageManager.IsCloudPath(package.packagePath) );
                }
            }

            /// <summary>
            /// Delegates to the owning package, so the asset must have been added to a package
            /// first; once cached, later reads come from memory unless a disk file exists.
            /// </summary>
            public void Cache()
            {
                package.CacheAsset(this);
            }

            public object Instantiate()
            {
                return package.Instantiate(this);
            }

            /// <summary>
            /// The result is unboxed directly, so a value of another type throws
            /// InvalidCastException instead of returning a default.
            /// </summary>
            public T Create<T>() where T : struct
            {
                return (T) Instantiate();
            }

            public T Instantiate<T>() where T : class
            {
                return Instantiate() as T;
            }

            /// <summary>
            /// Appends the checksum to the name: "Tree" with checksum "abc" becomes "Tree - abc".
            /// The name is then different whenever the content differs, so such assets do not
            /// replace each other in AddAsset.
            /// </summary>
            private void UniqueName()
            {
                m_AssetName += " - " + m_Checksum;
            }

            /// <summary>
            /// The caller owns the returned stream and must dispose it. For a package-backed asset,
            /// this is the whole package stream positioned at the asset's first byte, so the reader
            /// has to stop after size bytes itself. Returns null when no source applies.
            /// </summary>
            public Stream GetStream()
            {
                if (m_AssetPathOnDisk != null && File.Exists(m_AssetPathOnDisk))
                {
                    return new FileStream(m_AssetPathOnDisk, FileMode.Open, FileAccess.Read);
                }
                else if (m_AssetData != null)
                {
                    return new MemoryStream(m_AssetData);
                }
                else if (m_AssetOffset != -1 && m_AssetOffset > 0)
                {
                    var stream = package.m_PackageImplementation.GetStream();
                    stream.Position = m_AssetOffset;
                    return stream;
                }
                return null;
            }

            public Package package
            {
                get { return m_Package; }
                // Also rebuilds fullName as packageName, a dot and the current name. It is not
                // updated again if the package is later renamed.
                internal set
                {
                    m_Package = value;
                    m_FullName = m_Package.packageName + "." + name;
                }
            }

            public string name
            {
                get { return m_AssetName; }
            }

            public string fullName
            {
                get { return m_FullName; }
            }

            public AssetType type
            {
                get { return m_AssetType; }
            }

            public long offset
            {
                get { return m_AssetOffset; }
            }

            public int size
            {
                get { return m_AssetSize; }
            }

            public string pathOnDisk
            {
                get { return m_AssetPathOnDisk; }
            }

            public byte[] data
            {
                get { return m_AssetData; }
                internal set { m_AssetData = value; }
            }

            public string checksum
            {
                get { return m_Checksum; }
            }

            /// <summary>
            /// Later checks overwrite earlier ones, so the description prefers package location
            /// over memory over disk. This is the reverse of the precedence GetStream uses. The
            /// output reads as name, then type, checksum and source.
            /// </summary>
            public override string ToString()
            {
                var from = "";
                if (m_AssetPathOnDisk != null)
                {
                    from = "on disk at " + m_AssetPathOnDisk;
                }
                if (m_AssetData != null)
                {
                    from = "in memory";
                }
                if (m_AssetOffset != -1 && m_AssetOffset > 0)
                {
                    from = "in package '" + package + "' (" + m_AssetOffset + ", " + m_AssetSize + ")";
                }

                return string.Format("'{0}' [{1}, {3}, {2}]", m_AssetName, m_AssetType, from, m_Checksum);
            }

            #region Equality checkers
            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;

                // Casts directly, so comparing with an object of another type throws rather than
                // returning false.
                var t = (Asset)obj;
                return checksum == t.checksum;
            }

            public bool Equals(Asset p)
            {
                if (ReferenceEquals(p, null))
                    return false;

                return checksum == p.checksum;
            }

            public override int GetHashCode()
            {
                // Throws for an asset whose checksum is null, which only the transient constructor
                // produces.
                return checksum.GetHashCode();
            }

            /// <summary>
            /// Identical references, including two nulls, are equal. A single null is unequal, and
            /// otherwise only checksums are compared.
            /// </summary>
            public static bool operator ==(Asset a, Asset b)
            {
                if (ReferenceEquals(a, b))
                {
                    return true;
                }
               
                if ((object)a == null || (object)b == null)
                    return false;

                return a.checksum == b.checksum;
            }

            public static bool operator !=(Asset a, Asset b)
            {
                return !(a == b);
            }

            public bool isMainAsset
            {
                // When the package names no main asset, every asset in it counts as main. When it
                // does, only the asset whose name, including any unique suffix, matches exactly
                // counts.
                get { return package != null && (package.m_MainAsset == m_AssetName || string.IsNullOrEmpty(package.m_MainAsset)); }
            }
            #endregion
        }
        #endregion
    }
}

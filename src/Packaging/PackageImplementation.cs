using System.IO;

using ColossalFramework.IO;

namespace ColossalFramework.Packaging
{
    /// <summary>
    /// Where a package's bytes live. GetStream gives a fresh readable stream over the whole package, and
    /// dataOffset is where the package's own bytes start in it.
    /// </summary>
    public abstract class PackageImplementation
    {
        protected string m_PackagePath;

        public string packagePath
        {
            get { return m_PackagePath; }
        }

        public virtual string defaultSavePath
        {
            get { return m_PackagePath; }
        }

        /// <summary>
        /// A folder beside the saved file, named after it without the extension.
        /// </summary>
        public virtual string defaultExtractPath
        {
            get
            {
                var savePath = defaultSavePath;
                return savePath == null ? null : Path.Combine(Path.GetDirectoryName(savePath), Path.GetFileNameWithoutExtension(savePath));
            }
        }

        public virtual long dataOffset
        {
            get { return 0; }
        }

        public abstract Stream GetStream();

        /// <summary>
        /// Called before the package is written to path.
        /// </summary>
        public virtual void OnSave(string path)
        {
        }
    }

    /// <summary>
    /// A package file on disk, or a new package that has none until it is first saved.
    /// </summary>
    public class FilePackage : PackageImplementation
    {
        private byte[] m_Saved;

        public FilePackage()
        {
        }

        public FilePackage(string path)
        {
            m_PackagePath = path;
        }

        public override Stream GetStream()
        {
            return m_Saved != null ? (Stream)new MemoryStream(m_Saved, false) : new FileStream(m_PackagePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>
        /// A new package takes the path it is first saved to. An opened one keeps reading the bytes it was
        /// opened from, since its assets' offsets are those of that file: saved over that local file, it keeps them.
        /// </summary>
        public override void OnSave(string path)
        {
            if (m_PackagePath == null)
            {
                m_PackagePath = path;
            }
            else if (m_Saved == null && !PackageManager.IsCloudPath(m_PackagePath) && Path.GetFullPath(path) == Path.GetFullPath(m_PackagePath))
            {
                m_Saved = File.ReadAllBytes(path);
            }
        }

        public override string ToString()
        {
            return m_PackagePath ?? "New package";
        }
    }

    /// <summary>
    /// A package read whole into memory: from bytes, or from a file in the cloud.
    /// </summary>
    public class MemoryPackage : PackageImplementation
    {
        private readonly byte[] m_Data;

        public MemoryPackage(byte[] data)
        {
            m_Data = data;
        }

        public MemoryPackage(string path, byte[] data)
        {
            m_PackagePath = path;
            m_Data = data;
        }

        /// <summary>
        /// A cloud package is saved locally under its cloud file name.
        /// </summary>
        public override string defaultSavePath
        {
            get { return PackageManager.IsCloudPath(m_PackagePath) ? Path.Combine(DataLocation.localApplicationData, PackageManager.GetCloudPath(m_PackagePath)) : m_PackagePath; }
        }

        public override Stream GetStream()
        {
            return new MemoryStream(m_Data, false);
        }

        public override void OnSave(string path)
        {
            m_PackagePath = path;
        }

        public override string ToString()
        {
            return "Memory" + (m_PackagePath != null ? " " + m_PackagePath : string.Empty);
        }
    }

    /// <summary>
    /// A package stored as an asset of another package: read through the outer package's stream.
    /// </summary>
    public class PackagedPackage : PackageImplementation
    {
        private readonly Package.Asset m_Asset;

        public PackagedPackage(Package.Asset asset)
        {
            m_Asset = asset;
            m_PackagePath = asset.package.packagePath;
        }

        /// <summary>
        /// A nested package has no file of its own to save to.
        /// </summary>
        public override string defaultSavePath
        {
            get { return null; }
        }

        public override string defaultExtractPath
        {
            get
            {
                var outer = m_Asset.package.defaultExtractPath;
                return outer == null ? null : Path.Combine(outer, m_Asset.name);
            }
        }

        /// <summary>
        /// The asset's offset in the outer stream, unless its bytes come from memory or its own file.
        /// </summary>
        public override long dataOffset
        {
            get { return m_Asset.data == null && !(m_Asset.pathOnDisk != null && File.Exists(m_Asset.pathOnDisk)) ? m_Asset.offset : 0; }
        }

        public override Stream GetStream()
        {
            return m_Asset.GetStream();
        }

        public override string ToString()
        {
            return "Packaged in " + m_Asset.package;
        }
    }
}

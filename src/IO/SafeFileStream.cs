/*
 * Writes go straight to the temporary FileStream. The target file is untouched until Dispose
 * closes the temporary file and moves it to the target path. Reading is not supported, while
 * seeking and length pass through.
 */
using System;
using System.IO;

namespace ColossalFramework.IO
{
    /// <summary>
    /// A writable file stream that writes to a temporary file beside the target and puts it in the
    /// target's place when closed, so the target can be read while it is being rewritten.
    /// </summary>
    public class SafeFileStream : Stream
    {
        private readonly string m_Path;
        private readonly string m_TempPath;
        private FileStream m_Stream;

        public SafeFileStream(string path)
        {
            m_Path = path;
            // e.g. "save.dat.<32 hex digits>.tmp"; CreateNew throws if that name already exists
            // rather than overwriting it.
            m_TempPath = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            m_Stream = new FileStream(m_TempPath, FileMode.CreateNew, FileAccess.Write);
        }

        public override bool CanRead { get { return false; } }
        /// <summary>
        /// Both report false once disposed, when m_Stream is null.
        /// </summary>
        public override bool CanSeek { get { return m_Stream != null; } }
        public override bool CanWrite { get { return m_Stream != null; } }
        public override long Length { get { return m_Stream.Length; } }

        public override long Position
        {
            get { return m_Stream.Position; }
            set { m_Stream.Position = value; }
        }

        public override void Flush()
        {
            m_Stream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("SafeFileStream is write only");
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return m_Stream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            m_Stream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            m_Stream.Write(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && m_Stream != null)
            {
                // The temporary file must be closed before it can be moved, and clearing m_Stream
                // makes a second Dispose do nothing.
                m_Stream.Dispose();
                m_Stream = null;
                // File.Move throws when the destination exists, so an existing target is deleted
                // first.
                if (File.Exists(m_Path))
                {
                    File.Delete(m_Path);
                }
                File.Move(m_TempPath, m_Path);
            }
            base.Dispose(disposing);
        }
    }
}

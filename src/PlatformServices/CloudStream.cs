/*
 * Writes a named platform cloud file through a write handle opened in the constructor, collecting
 * small writes in a fixed buffer. Write checks its arguments and passes them to WriteInternal,
 * which either flushes and hands a block larger than the buffer straight to the cloud, or fills
 * the buffer through WriteSegment and flushes each time it is full. FlushBuffer sends the buffered
 * bytes and moves m_BufferStart forward, so Position is the bytes sent plus the bytes still
 * buffered. Dispose flushes, closes the handle, raises the cloud-file-created event after a
 * successful close, and then rethrows any flush or close error. Cancel drops the handle without
 * flushing or closing it.
 */
using System;
using System.IO;
using ColossalFramework.IO;

namespace ColossalFramework.PlatformServices
{
    public class CloudStream : Stream
    {
        #region Properties
        public string name
        {
            get { return m_Name; }
        }
        public override bool CanRead
        {
            // The stream cannot read yet, whatever access it was opened with.
            get { return false; }
        }
        public override bool CanWrite
        {
            // Write access is granted by either Write or ReadWrite. The one-argument constructor
            // passes ReadWrite.
            get { return (m_Access == FileAccess.Write) || (m_Access == FileAccess.ReadWrite);; }
        }
        public override bool CanSeek
        {
            get { return false; }
        }
        public override long Length
        {
            get 
            {
                if (m_Handle == UGCHandle.invalid)
                {
                    throw new ObjectDisposedException("Stream has been closed");
                }
                // The size is asked of the cloud by file name, so bytes still in the buffer may
                // not be counted.
                return PlatformService.cloud.GetSize(m_Name);
            }
        }
        public override long Position
        {
            // Example with a buffer of 8192: two writes of 5000 bytes leave m_BufferStart at 8192
            // and m_BufferOffset at 1808, so Position is 10000.
            get { return m_BufferStart + m_BufferOffset; } 
            set { throw new NotSupportedException("The stream does not support seeking"); }
        }
        #endregion

        #region Methods
        public override void Flush()
        {
            FlushBuffer();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotImplementedException("Cloud hasn't learn how to read yet");
        }

        public override long Seek (long offset, SeekOrigin origin)
        {
            throw new NotImplementedException("Cloud stream does not support seeking");
        }

        public override void SetLength(long value)
        { 
            // We cannot do anything here.
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Similar checks as those done in MemoryStream.Write
            if (m_Handle == UGCHandle.invalid)
            {
                throw new ObjectDisposedException("Stream has been closed");
            }
            if (buffer == null)
            {
                throw new ArgumentNullException("array");
            }
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset", "< 0");
            }
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count", "< 0");
            }
            // Example: with a 10-byte array, offset 6 and count 5 gives 6 > 5, so the call throws.
            if (offset > (buffer.Length - count))
            {
                throw new ArgumentException("Reading would overrun buffer");
            }
            WriteInternal(buffer, offset, count);
        }
        #endregion

        #region Overrides
        public CloudStream(string path) : this(path, FileAccess.ReadWrite, 8192)
        { }

        public CloudStream(string path, FileAccess access) : this(path, access, 8192)
        { }
        #endregion

        #region Private

        private string m_Name = "[Unknown]";

        private FileAccess m_Access;

        /// <summary>
        /// The handle stays invalid until WriteStreamOpen succeeds and becomes invalid again after
        /// Dispose or Cancel. Length and Write check it to detect a closed stream.
        /// </summary>
        private UGCHandle m_Handle = UGCHandle.invalid;

        private byte[] m_Buffer;

        private int m_BufferSize;

        /// <summary>
        /// This is the highest filled index in the buffer and is the number of bytes FlushBuffer
        /// sends.
        /// </summary>
        private int m_BufferLength;

        /// <summary>
        /// This is the next write position inside m_Buffer.
        /// </summary>
        private int m_BufferOffset;

        /// <summary>
        /// This is set whenever WriteSegment copies bytes, and FlushBuffer sends nothing while it
        /// is clear.
        /// </summary>
        private bool m_BufferDirty;

        /// <summary>
        /// This counts the bytes already handed to the cloud and is the base of Position.
        /// </summary>
        private long m_BufferStart;

        #endregion Private

        #region Overrides

        public CloudStream(string path, FileAccess access, int bufferSize)
        {
            if (path == null)
            {
                throw new ArgumentNullException("filename");
            }

            if (path.Length == 0)
            {
                throw new ArgumentException("Filename is empty");
            }

            // Characters listed in PathEscaper.kInvalidCloudChars are rejected before any cloud
            // call is made.
            if (path.IndexOfAny(PathEscaper.kInvalidCloudChars) != -1)
            {
                throw new ArgumentException("Filename has invalid chars");
            }

            m_Name = path;
            m_Access = access;
            
            // The write handle is opened before the buffer is allocated, so a failed open throws
            // without allocating a buffer.
            m_Handle = PlatformService.cloud.WriteStreamOpen(path);
            if (m_Handle == UGCHandle.invalid)
            {
                throw new IOException(path + ": invalid handle");
            }

            InitBuffer(bufferSize, false);
        }

        /// <summary>
        /// Finalizes an instance of the CloudStream class.
        /// </summary>
        ~CloudStream()
        {
            Dispose(false);
        }

        /// <summary>
        /// Closes the stream. 
        /// When disposing is <b>true</b>, also releases the buffer.
        /// </summary>
        /// <param name="disposing">
        /// <b>true</b> to release both managed and unmanaged resources; 
        /// <b>false</b> to release only unmanaged resources.
        /// </param>
        /// <exception cref="PlatformServiceIOException" >
        /// PlatformServices reported error when closing the platform-specific stream.
        /// </exception>
        protected override void Dispose(bool disposing)
        {
            Exception ex = null;
            // A stream that is already closed skips the flush and close, so a second Dispose does
            // not write again.
            if (m_Handle != UGCHandle.invalid)
            {
                try 
                {
                    // The buffered bytes must reach the cloud before the handle is closed. A flush
                    // error is held so that the close still runs.
                    FlushBuffer();
                }
                catch (Exception e) 
                {
                    ex = e;
                }
                if (!PlatformService.cloud.WriteStreamClose(m_Handle))
                {
                    // A failed close still closes the stream; a held flush error wins.
                    ex = ex ?? new PlatformServiceIOException("error closing the stream");
                }
                else
                {
                    // The event is raised only after a successful close.
                    PlatformService.TriggerCloudFileCreatedEvent(m_Name);
                }
                
                // From here on, Length and Write throw ObjectDisposedException.
                m_Handle = UGCHandle.invalid;
            }

            m_Access = 0;
            // The finalizer passes false, so only an explicit Dispose releases the buffer and
            // suppresses finalization.
            if (disposing)
            {
                m_Buffer = null;
                GC.SuppressFinalize(this);
            }
            
            if (ex != null)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Unsent buffered bytes are discarded. Afterwards the handle is invalid, so a later
        /// Dispose neither flushes, closes nor raises the created event.
        /// </summary>
        public void Cancel()
        {
            PlatformService.cloud.WriteStreamCancel(m_Handle);
            m_Handle = UGCHandle.invalid;
        }
        #endregion

        /// <summary>
        /// The constructor passes false for noBuffering, so the buffer always has at least 8 bytes.
        /// </summary>
        private void InitBuffer(int size, bool noBuffering)
        {
            if (noBuffering)
            {
                size = 0;
                m_Buffer = new byte[1];
            }
            else
            {
                if (size <= 0)
                {
                    throw new ArgumentOutOfRangeException("bufferSize", "Positive number required.");
                }
                // Example: a bufferSize of 3 becomes an 8-byte buffer, while 0 or a negative size
                // throws.
                if (size < 8)
                {
                    size = 8;
                }
                m_Buffer = new byte[size];
            }
            m_BufferSize = size;
            m_BufferStart = 0;
            m_BufferOffset = m_BufferLength = 0;
            m_BufferDirty = false;
        }

        public void WriteInternal(byte[] buffer, int offset, int count)
        {
            // A block larger than the whole buffer skips the copy and goes to the cloud directly.
            if (count > m_BufferSize)
            {
                // Pending buffered bytes are flushed first so the cloud receives them before the
                // new block.
                FlushBuffer();

                var bytesLeft = count;
                while (bytesLeft > 0) 
                {
                    if(!PlatformService.cloud.WriteStreamWrite(m_Handle, buffer, offset, bytesLeft))
                    {
                        throw new PlatformServiceIOException("error writing to stream");
                    }
                    bytesLeft -= count;
                    offset += count;
                }
                
                //  Update the the buffer start pointer.
                m_BufferStart += count;
                return;
            }

            // Each pass copies as much as fits in the remaining buffer space and flushes when the
            // data did not all fit. Example with 8192 bytes: offset 5000 and count 5000 copies
            // 3192, flushes, then copies 1808.
            var segmentOffset = 0;
            while (count > 0)
            {
                var written = WriteSegment(buffer, offset + segmentOffset, count);
                segmentOffset += written;
                count -= written;
                if (count == 0)
                {
                    return;
                }
                FlushBuffer();
            }
        }
        
        private int WriteSegment(byte[] buffer, int offset, int count)
        {
            //  Calculate the remaining size of the buffer.
            if (count > (m_BufferSize - m_BufferOffset))
            {
                // The copy is clamped to the free space left in the buffer, which can be zero when
                // the buffer is full.
                count = (m_BufferSize - m_BufferOffset);
            }

            //  Copy the data to the buffer and update the pointers.
            if (count > 0) 
            {
                Buffer.BlockCopy(buffer, offset, m_Buffer, m_BufferOffset, count);
                m_BufferOffset += count;
                // Writes only append, so the length only grows here until the next flush resets
                // it.
                if (m_BufferOffset > m_BufferLength) 
                {
                    //  Update the length of data in the buffer here.
                    m_BufferLength = m_BufferOffset;
                }
                m_BufferDirty = true;
            }
            return count;
        }
        
        private void FlushBufferIfDirty()
        {
            if (!m_BufferDirty)
            {
                return;
            }

            FlushBuffer();
        }
        
        private void FlushBuffer()
        {
            // A clean buffer is not sent, so Flush and Dispose on an unchanged stream make no
            // cloud write call.
            if (m_BufferDirty) 
            {
                if (!PlatformService.cloud.WriteStreamWrite(m_Handle, m_Buffer, 0, m_BufferLength))
                {
                    throw new PlatformServiceIOException("error writing to stream");
                }
            
                //  Update the buffer start pointer and reset the buffer.
                m_BufferStart += m_BufferOffset;
                // The buffer is reused from its start, and the bytes already sent are now counted
                // in m_BufferStart.
                m_BufferOffset = m_BufferLength = 0;
                m_BufferDirty = false;
            }
        }
    }
}

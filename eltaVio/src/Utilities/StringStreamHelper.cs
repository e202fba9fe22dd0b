/*
 * Frames strings on a stream as a two-byte big-endian byte count followed by that many UTF-8
 * bytes. WriteString and ReadString mirror each other, so both ends of the stream must use this
 * format. The helper keeps the stream it was given and closes it in Dispose, so the caller should
 * not use that stream afterwards.
 */
using System;
using System.IO;
using System.Text;

namespace dalnoTiaServer.Utilities
{
    /// <summary>
    /// Reads and writes strings on a stream (a pipe): a 2-byte big-endian length, then the UTF-8
    /// bytes.
    /// </summary>
    public class StringStreamHelper : IDisposable
    {
        private Stream vrcIOStream;
        private UTF8Encoding vrcEncoding;

        public StringStreamHelper(Stream ioStream)
        {
            vrcIOStream = ioStream;
            vrcEncoding = new UTF8Encoding();
        }

        // Read string from an Stream object
        public string ReadString()
        {
            int vrlLen;
            // The high byte comes first, so a prefix of 0x01 0x2C gives 1 * 256 + 44 = 300 bytes
            // to read.
            vrlLen = this.vrcIOStream.ReadByte() * 256;
            vrlLen += this.vrcIOStream.ReadByte();

            byte[] vrlInBuffer = new byte[vrlLen];
            int vrlRead = 0;
            // Read may return fewer bytes than asked for, so the loop keeps reading at the current
            // offset until the count is reached. A return of 0 means the stream ended.
            while (vrlRead < vrlLen)
            {
                int vrlChunk = this.vrcIOStream.Read(vrlInBuffer, vrlRead, vrlLen - vrlRead);
                if (vrlChunk <= 0)
                {
                    break;
                }
                vrlRead += vrlChunk;
            }

            return this.vrcEncoding.GetString(vrlInBuffer);
        }

        //Write string to an stream
        public int WriteString(string outString)
        {
            byte[] outBuffer = this.vrcEncoding.GetBytes(outString);
            int vrlLen = outBuffer.Length;

            // Longer strings are cut to their first 65535 bytes, the most a two-byte count can
            // express.
            if (vrlLen > UInt16.MaxValue)
            {
                vrlLen = UInt16.MaxValue;
            }

            // For 300 bytes this writes 300 / 256 = 1 and then 300 & 255 = 44.
            this.vrcIOStream.WriteByte((byte)(vrlLen / 256));
            this.vrcIOStream.WriteByte((byte)(vrlLen & 255));
            this.vrcIOStream.Write(outBuffer, 0, vrlLen);
            this.vrcIOStream.Flush();

            return outBuffer.Length + 2;
        }

        public void Dispose()
        {
            this.vrcIOStream.Close();
            this.vrcIOStream.Dispose();
            this.vrcEncoding = null;
        }
    }
}

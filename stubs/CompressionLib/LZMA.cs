// Stand-in for the outside library CompressionLib (class LZMA), which is not available.
// Contract (inferred from its only caller, 010 inMobilus.cs, see README):
//   Compress(text)   = Base64( LZMA( UTF-8(text) ) ), XML-safe, returned to the device as the WCF string;
//   Decompress(text) reverses it (the text is what RC4 decrypts from the device's hex request).
// LZMA bytes: 5 property bytes, the uncompressed length as 8 bytes little-endian, then the LZMA stream
// (the plain ".lzma" layout). The work is handed on to SharpCompress's LzmaStream.
using System;
using System.IO;
using System.Text;
using SharpCompress.Compressors.LZMA;

namespace CompressionLib
{
    public static class LZMA
    {
        public static string Compress(string vrpText)
        {
            byte[] vrlData = Encoding.UTF8.GetBytes(vrpText ?? string.Empty);
            using (MemoryStream vrlPacked = new MemoryStream())
            {
                byte[] vrlProperties;
                using (MemoryStream vrlBody = new MemoryStream())
                {
                    using (LzmaStream vrlLzma = new LzmaStream(new LzmaEncoderProperties(), false, vrlBody))
                    {
                        vrlLzma.Write(vrlData, 0, vrlData.Length);
                        vrlProperties = vrlLzma.Properties;
                    }
                    vrlPacked.Write(vrlProperties, 0, vrlProperties.Length);
                    vrlPacked.Write(BitConverter.GetBytes((long)vrlData.Length), 0, 8);
                    byte[] vrlBodyBytes = vrlBody.ToArray();
                    vrlPacked.Write(vrlBodyBytes, 0, vrlBodyBytes.Length);
                }
                return Convert.ToBase64String(vrlPacked.ToArray());
            }
        }

        public static string Decompress(string vrpText)
        {
            byte[] vrlPacked = Convert.FromBase64String(vrpText);
            byte[] vrlProperties = new byte[5];
            Array.Copy(vrlPacked, vrlProperties, 5);
            long vrlLength = BitConverter.ToInt64(vrlPacked, 5);
            if (vrlLength == 0)
            {
                return string.Empty;
            }
            using (MemoryStream vrlBody = new MemoryStream(vrlPacked, 13, vrlPacked.Length - 13))
            using (LzmaStream vrlLzma = new LzmaStream(vrlProperties, vrlBody, vrlPacked.Length - 13, vrlLength))
            using (MemoryStream vrlOut = new MemoryStream())
            {
                vrlLzma.CopyTo(vrlOut);
                return Encoding.UTF8.GetString(vrlOut.ToArray());
            }
        }
    }
}

/*
 * Decodes a second embedded resource once into a static byte array and serves strings from it by
 * offset. Each string is stored behind the same variable-width length prefix that
 * EmbeddedResourceReader.CopyBlock uses.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace EmbeddedData
{
    internal class EmbeddedStringReader
    {
        internal static readonly byte[] Data;

        static EmbeddedStringReader()
        {
            if (Data == null)
            {
                string name = "SGlnaENoZW0uTWFzc0Zyb250aWVyLlNlYXJjaC5TcGVjdHJhLlRoZXJtbyQ=";
                byte[] bytes = Convert.FromBase64String(name);
                name = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
                Data = ResourceDecoder.Decode(97L, stream);
            }
        }

        internal static string ReadString(int offset)
        {
            int length;
            if ((Data[offset] & 0x80) == 0)
            {
                length = Data[offset];
                offset++;
            }
            else if ((Data[offset] & 0x40) == 0)
            {
                length = (Data[offset] & 0x7F) << 8;
                length |= Data[offset + 1];
                offset += 2;
            }
            else
            {
                length = (Data[offset] & 0x3F) << 24;
                length |= Data[offset + 1] << 16;
                length |= Data[offset + 2] << 8;
                length |= Data[offset + 3];
                offset += 4;
            }
            // A zero-length prefix gives string.Empty without touching the bytes after it.
            if (length < 1)
            {
                return string.Empty;
            }
            // The length is a byte count of UTF-16 little-endian text, so a 6-byte block yields 3
            // characters. Interning makes repeated reads of equal text return one shared instance.
            string value = Encoding.Unicode.GetString(Data, offset, length);
            return string.Intern(value);
        }
    }
}

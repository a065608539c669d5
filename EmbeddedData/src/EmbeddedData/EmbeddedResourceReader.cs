/*
 * Loads one embedded manifest resource once, passes it through ResourceDecoder, and keeps the
 * decoded bytes in a shared static array that other code reads by fixed offset. The static
 * constructor fills Data before any reader runs, so callers pass only offsets. The numeric readers
 * reinterpret the bytes at an offset in the machine's byte order, and CopyBlock copies a
 * length-prefixed block into a caller's array.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace EmbeddedData
{
    internal class EmbeddedResourceReader
    {
        internal static readonly byte[] Data;
        internal readonly int Size;

        static EmbeddedResourceReader()
        {
            if (Data == null)
            {
                string name = "SGlnaENoZW0uTWFzc0Zyb250aWVyLlNlYXJjaC5TcGVjdHJhLlRoZXJtbyU=";
                // The resource name is stored as Base64 of UTF-8 text and is turned back into a
                // string before the lookup.
                byte[] bytes = Convert.FromBase64String(name);
                name = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
                Data = ResourceDecoder.Decode(97L, stream);
            }
        }

        internal static int ReadInt32(int offset)
        {
            return BitConverter.ToInt32(Data, offset);
        }

        internal static long ReadInt64(int offset)
        {
            return BitConverter.ToInt64(Data, offset);
        }

        internal static float ReadSingle(int offset)
        {
            return BitConverter.ToSingle(Data, offset);
        }

        internal static double ReadDouble(int offset)
        {
            return BitConverter.ToDouble(Data, offset);
        }

        internal static void CopyBlock(Array target, int offset)
        {
            int length;
            // The first byte sets the width of the length prefix. Top bit clear gives a one-byte
            // length of 0–127. Top bits 10 give a 15-bit length from two bytes, and top bits 11
            // give a 30-bit length from four bytes, both big-endian. For example, 0x81 0x02 yields
            // (0x01<<8)|0x02 = 258.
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
            // A zero length leaves target untouched. The length counts bytes, not elements of
            // target.
            if (length < 1)
            {
                return;
            }
            Buffer.BlockCopy(Data, offset, target, 0, length);
        }
    }
}

/*
 * Turns a resource stream into a byte array. The stream starts with a three-byte header whose
 * first byte, bitwise inverted, holds flags: mask 2 selects DES decryption using an IV and key
 * read next from the stream, and mask 8 selects Deflate decompression of the data, whether or not
 * it was decrypted first. Both stages write into static MemoryStreams reused across calls, so
 * Decode goes through DecodeLocked to serialize calls on SyncRoot. If neither flag is set, the
 * bytes after the header are returned unchanged.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;

namespace EmbeddedData
{
    internal class ResourceDecoder
    {
        private static readonly object SyncRoot;
        private static readonly int DecryptCapacity;
        private static readonly int InflateCapacity;
        private static readonly MemoryStream DecryptBuffer;
        private static readonly MemoryStream InflateBuffer;

        static ResourceDecoder()
        {
            DecryptCapacity = int.MaxValue;
            InflateCapacity = int.MinValue;
            DecryptBuffer = new MemoryStream(0);
            InflateBuffer = new MemoryStream(0);
            SyncRoot = new object();
        }

        /// <summary>
        /// Takes the 16 hex digits after "PublicKeyToken=" in the assembly's full name and returns
        /// them as 8 bytes in written order. On a little-endian machine BitConverter emits the
        /// parsed long low byte first, so Array.Reverse restores text order: "0123456789abcdef"
        /// yields 01 23 45 67 89 ab cd ef. Returns null when the token is absent, begins with n (as
        /// in "null"), or fails to parse.
        /// </summary>
        private static byte[] GetPublicKeyToken(Assembly assembly)
        {
            try
            {
                string fullName = assembly.FullName;
                int index = fullName.IndexOf("PublicKeyToken=");
                if (index < 0)
                {
                    index = fullName.IndexOf("publickeytoken=");
                }
                if (index < 0)
                {
                    return null;
                }
                // 15 is the length of "PublicKeyToken=", so index now points at the first hex
                // digit.
                index += 15;
                if (fullName[index] == 'n' || fullName[index] == 'N')
                {
                    return null;
                }
                string token = fullName.Substring(index, 16);
                long value = long.Parse(token, NumberStyles.HexNumber);
                byte[] bytes = BitConverter.GetBytes(value);
                Array.Reverse(bytes);
                return bytes;
            }
            catch
            {
            }
            return null;
        }

        internal static byte[] DecodeLocked(Stream stream)
        {
            lock (SyncRoot)
            {
                return DecodeStream(97L, stream);
            }
        }

        internal static byte[] Decode(long tag, Stream stream)
        {
            try
            {
                return DecodeLocked(stream);
            }
            catch (HostProtectionException)
            {
                return DecodeStream(97L, stream);
            }
        }

        internal static byte[] DecodeStream(long tag, Stream stream)
        {
            Stream source = stream;
            MemoryStream result = null;
            // The stored first byte is inverted, and the next two header bytes are skipped. A
            // stored 0xF5 inverts to low byte 0x0A, which sets both mask 2 and mask 8.
            ushort flags = (ushort)stream.ReadByte();
            flags = (ushort)~flags;
            for (int i = 1; i < 3; i++)
            {
                stream.ReadByte();
            }
            if ((flags & 2) != 0)
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] iv = new byte[8];
                // The 8-byte IV and then the 8-byte key follow directly after the header.
                stream.Read(iv, 0, 8);
                des.IV = iv;
                byte[] key = new byte[8];
                stream.Read(key, 0, 8);
                bool emptyKey = true;
                foreach (byte b in key)
                {
                    if (b != 0)
                    {
                        emptyKey = false;
                        break;
                    }
                }
                // When all eight key bytes read from the stream are zero, the key comes from the
                // executing assembly's public key token instead.
                if (emptyKey)
                {
                    key = GetPublicKeyToken(Assembly.GetExecutingAssembly());
                }
                des.Key = key;
                if (DecryptBuffer == null)
                {
                    if (DecryptCapacity == int.MaxValue)
                    {
                        DecryptBuffer.Capacity = (int)stream.Length;
                    }
                    else
                    {
                        DecryptBuffer.Capacity = DecryptCapacity;
                    }
                }
                // Writing restarts at the front of the shared buffer on each call.
                DecryptBuffer.Position = 0L;
                ICryptoTransform decryptor = des.CreateDecryptor();
                int inputBlockSize = decryptor.InputBlockSize;
                byte[] output = new byte[decryptor.OutputBlockSize];
                byte[] input = new byte[decryptor.InputBlockSize];
                int position = (int)stream.Position;
                // Whole blocks are transformed only while more than one block's worth of stream
                // remains, so the last 1 to 8 bytes go to TransformFinalBlock. With a 40-byte
                // stream and position 19, blocks at 19 and 27 are transformed, and then 35+8=43 is
                // not below 40, so the final call gets 5 bytes.
                while (position + inputBlockSize < stream.Length)
                {
                    stream.Read(input, 0, inputBlockSize);
                    int written = decryptor.TransformBlock(input, 0, inputBlockSize, output, 0);
                    DecryptBuffer.Write(output, 0, written);
                    position += inputBlockSize;
                }
                stream.Read(input, 0, (int)(stream.Length - position));
                byte[] last = decryptor.TransformFinalBlock(input, 0, (int)(stream.Length - position));
                DecryptBuffer.Write(last, 0, last.Length);
                // The decrypted buffer, rewound, becomes the input for the inflate stage.
                source = DecryptBuffer;
                source.Position = 0L;
                result = DecryptBuffer;
            }
            if ((flags & 8) != 0)
            {
                try
                {
                    if (InflateBuffer == null)
                    {
                        if (InflateCapacity == int.MinValue)
                        {
                            InflateBuffer.Capacity = (int)source.Length * 2;
                        }
                        else
                        {
                            InflateBuffer.Capacity = InflateCapacity;
                        }
                    }
                    InflateBuffer.Position = 0L;
                    // source is the decrypted buffer when mask 2 was set, and otherwise the
                    // original stream just past the header.
                    DeflateStream inflater = new DeflateStream(source, CompressionMode.Decompress);
                    int bufferSize = 1000;
                    byte[] buffer = new byte[bufferSize];
                    int read;
                    // Reading stops at the first read that returns fewer than 1000 bytes.
                    do
                    {
                        read = inflater.Read(buffer, 0, bufferSize);
                        if (read > 0)
                        {
                            InflateBuffer.Write(buffer, 0, read);
                        }
                    } while (read >= bufferSize);
                    // result is set only after inflation completes, so an exception caught below
                    // leaves result as the decrypt stage set it, or null.
                    result = InflateBuffer;
                }
                catch (Exception)
                {
                }
            }
            if (result != null)
            {
                return result.ToArray();
            }
            // Reached only when no stage produced output; the stream's remaining bytes are
            // returned as read.
            byte[] data = new byte[stream.Length - stream.Position];
            stream.Read(data, 0, data.Length);
            return data;
        }
    }
}

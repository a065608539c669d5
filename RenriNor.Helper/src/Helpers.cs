/*
 * Static helpers for a binary stream format and for parsing pasted text tables. Writers and
 * readers come in pairs and must be called in the same order: 8-bit strings with an Int32 length
 * prefix, 16-bit strings with a 7-bit-encoded byte count, nullable numbers behind a one-byte
 * presence flag, versions as four Int32 values, ushort-tagged variants, and nested objects wrapped
 * as a length-prefixed memory block. The table helpers form a chain: CountDimension sizes the
 * text, LoadGridData fills a grid indexed [column][row], TrimGridData strips empty edges, and
 * GetOrientation and CountSkipLines decide how the mass and abundance data lie. Enum extensions
 * read DescriptionAttribute and EnumOrder through reflection.
 */
using RenriNor.Interfaces;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Reflection;

namespace RenriNor.Helper
{
	/// <summary>
	/// The only fields are constants, so every helper works purely on its arguments and the stream
	/// passed in.
	/// </summary>
	public static class Helpers
	{
		#region OLE Stream Read-Write

		/// <summary>
		/// Tags are written as a ushort before each variant payload by VariantToStream and matched
		/// by VariantFromStream; a tag missing from that switch makes the reader throw
		/// NotSupportedException.
		/// </summary>
		const ushort varEmpty = 0x0000;
		const ushort varNull = 0x0001;
		const ushort varSmallint = 0x0002;
		const ushort varInteger = 0x0003;
		const ushort varSingle = 0x0004;
		const ushort varDouble = 0x0005;
		const ushort varCurrency = 0x0006;
		const ushort varDate = 0x0007;
		const ushort varOleStr = 0x0008;
		const ushort varDispatch = 0x0009;
		const ushort varError = 0x000A;
		const ushort varBoolean = 0x000B;
		const ushort varVariant = 0x000C;
		const ushort varUnknown = 0x000D;
		const ushort varShortInt = 0x0010;
		const ushort varByte = 0x0011;
		const ushort varWord = 0x0012;
		const ushort varLongWord = 0x0013;
		const ushort varInt64 = 0x0014;
		const ushort varStrArg = 0x0048;
		const ushort varString = 0x0100;
		const ushort varAny = 0x0101;
		const ushort varTypeMask = 0x0FFF;
		const ushort varArray = 0x2000;
		const ushort varByRef = 0x4000;

		#endregion

		/// <summary>
		/// In Or mode an earlier true state is kept. Every other mode returns newState.
		/// </summary>
		public static bool CopyWasModified(
		bool oldState, bool newState,
		CopyMode mode)
		{
			if (mode == CopyMode.Copy) return newState;
			// Example: oldState true and newState false returns true in Or mode but false in Copy
			// mode.
			if (mode == CopyMode.Or) return oldState || newState;
			return newState;
		}


		public static void StringToStream8(string str, BinaryWriter writer)
		{
			// A null string is written as length 0 with no bytes, so StringFromStream8 reads it
			// back as an empty string rather than null.
			var len = str?.Length ?? 0;
			// The Int32 prefix counts characters, and StringFromStream8 uses it as the number of
			// bytes to read.
			writer.Write(len);
			if (len > 0)
			{
				var utf8 = Encoding.ASCII;
				var stringInBytes = utf8.GetBytes(str);
				writer.Write(stringInBytes);

			}
		}

		/// <summary>
		/// Extension form of StringToStream8; ReadCompatibleString8 reads the same layout back.
		/// </summary>
		public static void WriteCompatibleString8(this BinaryWriter writer, string str)
		{
			StringToStream8(str, writer);
		}

		#region StringToStream8


		/// <summary>
		/// Writes only the ASCII bytes with no length prefix, so the reader must already know the
		/// length, as StringFromStreamInternal takes it in stringLen.
		/// </summary>
		internal static void StringToStreamInternal(string str, BinaryWriter writer)
		{
			var len = str?.Length ?? 0;
			if (len > 0)
			{
				var utf8 = Encoding.ASCII;
				var stringInBytes = utf8.GetBytes(str);
				writer.Write(stringInBytes);
			}
		}



		#region string from stream

		/// <summary>
		/// Read a string from the given reader, using
		/// the same format as WriteCompatibleString.
		/// </summary>
		public static string StringFromStream8(BinaryReader reader, int maxStringLen = 0)
		{
			// A maxStringLen of 0 disables the check; with maxStringLen 100 a prefix of 200 throws
			// before any bytes are consumed.
			var length = reader.ReadInt32();
			if (maxStringLen > 0 && maxStringLen < length)
				throw new InvalidOperationException("Invalid data");

			// If the stream ends early ReadBlock returns fewer bytes than the prefix, and the
			// result is a shorter string rather than an exception.
			var bytes = ReadBlock(reader, length);
			var utf8 = Encoding.ASCII;

			return utf8.GetString(bytes);
		}

		/// <summary>
		/// Byte count above which ReadBlock stops making a single ReadBytes call and reads in a
		/// loop instead.
		/// </summary>
		private const int ReadChunkSize = 81920;

		/// <summary>
		/// Reads up to count bytes, growing the result with the data
		/// actually present in the stream rather than with the prefix.
		/// </summary>
		private static byte[] ReadBlock(BinaryReader reader, int count)
		{
			// Small counts go through one ReadBytes call, which itself returns a shorter array at
			// end of stream.
			if (count <= ReadChunkSize)
				return reader.ReadBytes(count);

			// The buffer grows only by bytes actually read, so a large prefix over a short stream
			// does not allocate the full prefix size. Example: count 1,000,000 with 100,000 bytes
			// present reads 81920, then 18080, then an empty chunk ends the loop with 100,000
			// bytes.
			using (var block = new MemoryStream())
			{
				while (count > 0)
				{
					var chunk = reader.ReadBytes(Math.Min(count, ReadChunkSize));
					if (chunk.Length == 0)
						break;
					block.Write(chunk, 0, chunk.Length);
					count -= chunk.Length;
				}
				return block.ToArray();
			}
		}

		/// <summary>
		/// Extension form of StringFromStream8, paired with WriteCompatibleString8.
		/// </summary>
		public static string ReadCompatibleString8(this BinaryReader reader, int maxStringLen = 0)
		{
			return StringFromStream8(reader, maxStringLen);
		}



		/// <summary>
		/// Counterpart of StringToStreamInternal: reads up to stringLen bytes with no prefix.
		/// </summary>
		internal static string StringFromStreamInternal(BinaryReader reader, int stringLen)
		{

			var bytes = ReadBlock(reader, stringLen);
			var utf8 = Encoding.ASCII;

			return utf8.GetString(bytes);

		}

		#endregion



		#endregion

		#region CopyToMemoryStream

		/// <summary>
		/// Order Major, Minor, Build, Revision is the order VersionFromStream reads back.
		/// </summary>
		public static void VersionToStream(Version value, BinaryWriter writer)
		{
			writer.Write(value.Major);
			writer.Write(value.Minor);
			writer.Write(value.Build);
			writer.Write(value.Revision);
		}

		/// <summary>
		/// The header layout belongs to CaptionedStreamableVersion.WriteStreamVersion; ReadHeader
		/// expects the same magicHeader string.
		/// </summary>
		public static void WriteHeader(ref CaptionedStreamableVersion version, BinaryWriter writer, string magicHeader)
		{
			version.WriteStreamVersion(writer, magicHeader);
		}

		/// <summary>
		/// Returns 0 for a foreign header, otherwise the read version as main * 10000 + secondary * 100 + patch.
		/// </summary>
		public static int ReadHeader(ref CaptionedStreamableVersion current, BinaryReader reader, string magicHeader, ref CaptionedStreamableVersion dataVersion)
		{
			// Any result of CheckReadStreamVersion above current.CompatibilityKey gives 0.
			// Otherwise data version 2.3.4 gives 2*10000 + 3*100 + 4 = 20304.
			if (current.CheckReadStreamVersion(reader, magicHeader, out dataVersion) > current.CompatibilityKey) return 0;
			return dataVersion.MainVer * 10000 + dataVersion.SecVer * 100 + dataVersion.Patch;
		}

		public static Version VersionFromStream(BinaryReader reader)
		{
			// Reads the four Int32 values in the order VersionToStream wrote them.
			var Result = new Version(
				reader.ReadInt32(),
				reader.ReadInt32(),
				reader.ReadInt32(),
				reader.ReadInt32());

			return Result;
		}

		/// <summary>
		/// Layout is a flag byte, 0 for null and 1 otherwise, then the 8-byte double only when
		/// present, so null takes 1 byte and a value 9. A plain double argument binds to
		/// BinaryWriter's own Write(double) instead, because instance methods win over extensions.
		/// </summary>
		public static void Write(this BinaryWriter writer, double? value)
		{
			writer.Write((byte)(value == null ? 0 : 1));
			if (value != null)
			{
				writer.Write((double)value);
			}
		}

		public static double? ReadNullableDouble(this BinaryReader reader)
		{
			// Any nonzero flag byte counts as present, not just 1.
			if (reader.ReadByte() == 0)
				return null;
			else
				return reader.ReadDouble();
		}

		/// <summary>
		/// Same flag layout for float: 1 byte for null, 5 for a value.
		/// </summary>
		public static void Write(this BinaryWriter writer, float? value)
		{
			writer.Write((byte)(value == null ? 0 : 1));
			if (value != null)
			{
				writer.Write((float)value);
			}
		}

		/// <summary>
		/// Mirrors the float writer: the flag byte first, then four bytes only when the flag is
		/// nonzero.
		/// </summary>
		public static float? ReadNullableSingle(this BinaryReader reader)
		{
			if (reader.ReadByte() == 0)
				return null;
			else
				return reader.ReadSingle();
		}

		/// <summary>
		/// Same flag layout for int: 1 byte for null, 5 for a value.
		/// </summary>
		public static void Write(this BinaryWriter writer, int? value)
		{
			writer.Write((byte)(value == null ? 0 : 1));
			if (value != null)
			{
				writer.Write((int)value);
			}
		}

		/// <summary>
		/// Mirrors the int writer: the flag byte first, then four bytes only when the flag is
		/// nonzero.
		/// </summary>
		public static int? ReadNullableInt32(this BinaryReader reader)
		{
			if (reader.ReadByte() == 0)
				return null;
			else
				return reader.ReadInt32();
		}

		#endregion

		#region Stream conversion


		/// <summary>
		/// The content is serialized into its own MemoryStream first so its byte length is known
		/// and can be written as an Int32 ahead of the bytes; ReadAsMemoryBlock relies on that
		/// prefix to bound the content's reads.
		/// </summary>
		public static void WriteAsMemoryBlock(this BinaryWriter bw, IStreamable content)
		{
			// копируем содержимое в MemoryStream, тк писать в поток форм нельзя
			using (MemoryStream memoryStream = new MemoryStream())
			{
				byte[] bytesInStream;
				// Disposing this writer flushes it and also closes memoryStream;
				// MemoryStream.ToArray still returns the data after closing, so reading the bytes
				// after this block works.
				using (BinaryWriter mzBinaryWriter = new BinaryWriter(memoryStream))
				{
					content.SaveToStream(mzBinaryWriter);
				}
				// получаем массив байт из памяти
				bytesInStream = memoryStream.ToArray();

				// записываем в текущий поток блок памяти
				bw.Write(bytesInStream.Length);
				bw.Write(bytesInStream);
			}
		}

		public static void ReadAsMemoryBlock(this BinaryReader br, IStreamable content)
		{
			// Block length written by WriteAsMemoryBlock.
			int bytesLen = br.ReadInt32();


			using (MemoryStream memoryStream = new MemoryStream())
			{
				// The whole block is consumed from the outer reader before LoadFromStream runs, so
				// if the content reads fewer bytes than its block, the outer stream is still
				// positioned after the block.
				byte[] bytesInStream = ReadBlock(br, bytesLen);
				memoryStream.Write(bytesInStream, 0, bytesInStream.Length);
				// Without rewinding, the inner reader would start at the end of the copied bytes
				// and LoadFromStream would see no data.
				memoryStream.Position = 0;

				// Read from memory stream 
				using (BinaryReader mzBinaryReader = new BinaryReader(memoryStream))
				{
					content.LoadFromStream(mzBinaryReader);
				}
			}
		}

		#endregion


		#region length-prefixed strings

		/// <summary>
		/// Write a length-prefixed string into the stream,
		/// using 7-bit encoding for the length prefix and
		/// storing two octets per UTF-16 code point.
		/// </summary>
		public static void StringToStream16(string value, BinaryWriter writer)
		{
			// Unlike StringToStream8, a null string is rejected here rather than written as empty.
			if (value == null)
				throw new ArgumentNullException(nameof(value));
			// The prefix is a byte count at two bytes per UTF-16 char, e.g. "AB" gives 4.
			var length = 2 * value.Length;
			Write7BitEncodedInt(length, writer);
			// 128 bytes hold 64 chars per chunk; the size must be even because each char fills two
			// bytes.
			var buffer = new byte[128]; // must be large multiple of two
			if (length <= buffer.Length)
			{
				GetBytes(value, 0, value.Length, buffer);
				writer.Write(buffer, 0, length);
			}
			else
			{
				// loop, writing chunks
				var pos = 0;
				// Example: 100 chars give 200 bytes; pos 0 writes 128 bytes, pos 64 writes 72
				// bytes as GetBytes stops at the string end, and pos 128 ends the loop.
				while (pos < value.Length)
				{
					var len = GetBytes(value, pos, buffer.Length / 2, buffer);
					writer.Write(buffer, 0, len);
					pos += buffer.Length / 2;
				}
			}
		}



		/// <summary>
		/// Low 7-bit group first. Example: 300 (0x12C) is written as 0xAC then 0x02. A negative
		/// value, taken as uint, always takes five bytes.
		/// </summary>
		private static void Write7BitEncodedInt(int value, BinaryWriter writer)
		{
			// Write out an int 7 bits at a time. The high bit of the byte,
			// when on, tells reader to continue reading more bytes.
			var v = (uint)value;   // support negative numbers
			while (v >= 0x80)
			{
				writer.Write((byte)(v | 0x80));
				v >>= 7;
			}
			writer.Write((byte)v);
		}

		/// <summary>
		/// Fills buffer from index 0 with each char as low byte then high byte and returns the
		/// bytes filled, which is under 2 * len when the string ends first.
		/// </summary>
		private static int GetBytes(string value, int pos, int len, byte[] buffer)
		{
			if (buffer.Length < 2 * len)
				throw new ArgumentException("buffer to small.");
			var byteLen = 0;
			var end = pos + len;
			for (var i = pos; i < end && i < value.Length; ++i)
			{
				var c = value[i];
				buffer[2 * (i - pos) + 0] = (byte)(c & 0xff);
				buffer[2 * (i - pos) + 1] = (byte)((c >> 8) & 0xff);
				byteLen += 2;
			}
			return byteLen;
		}

		/// <summary>
		/// Read chunk for StringFromStream16: 1024 bytes, i.e. 512 chars.
		/// </summary>
		private const int BufferSize = 1024;

		public static string StringFromStream16(BinaryReader reader,
			int maxStringLen = 0)
		{
			var stringBytes = Read7BitEncodedInt(reader, maxStringLen);

			var sb = new StringBuilder(Math.Min(stringBytes, BufferSize) / 2);

			// Short reads are not checked on this path: an odd byte count makes SetBytes throw
			// FormatException, while an even one yields a shorter string.
			if (stringBytes <= BufferSize)
			{
				// optimise for small reads
				var bytes = reader.ReadBytes(stringBytes);
				SetBytes(bytes, sb);
				return sb.ToString();
			}

			// Example: 2500 bytes are read as 1024, 1024 and 452; any short chunk throws.
			// Subtracting BufferSize instead of count only differs on the last chunk, where it
			// still drives stringBytes to zero or below and ends the loop.
			while (stringBytes > 0)
			{
				var count = Math.Min(BufferSize, stringBytes);
				var bytes1 = reader.ReadBytes(count);
				if (bytes1.Length != count)
					throw new EndOfStreamException("Missing data in stream?");
				SetBytes(bytes1, sb);
				stringBytes -= BufferSize;
			}
			return sb.ToString();
		}

		/// <summary>
		/// Rebuilds each char low byte first, the inverse of GetBytes; an odd byte count cannot
		/// form whole chars and throws.
		/// </summary>
		private static void SetBytes(byte[] bytes, StringBuilder sb)
		{
			if (bytes.Length % 2 != 0)
				throw new FormatException(
					"Bad length of UTF-8 stream.");
			for (var i = 0; i < bytes.Length; i += 2)
			{
				var c1 = bytes[i];
				var c2 = bytes[i + 1];
				sb.Append((char)((c2 << 8) | c1));
			}
		}

		/// <summary>
		/// Inverse of Write7BitEncodedInt. shift goes 0, 7, 14, 21, 28 and reaches 35 after five
		/// bytes, so a fifth byte that still has its high bit set ends in FormatException.
		/// </summary>
		private static int Read7BitEncodedInt(BinaryReader reader, int maxStringLen)
		{
			var result = 0;
			var shift = 0;
			while (shift != 0x23)
			{
				var current = reader.ReadByte();
				result |= (current & 0x7f) << (shift & 0x1f);
				// The partial value is checked after every byte; with maxStringLen 10, any result
				// above 150 is rejected.
				if ((maxStringLen > 0) && (result > (15 * maxStringLen)))
					throw new FormatException("Length of string greater than maxStringLen parameter.");

				shift += 7;
				if ((current & 0x80) == 0)
				{
					return result;
				}
			}
			throw new FormatException();
		}

		#endregion


		#region IMassSpecDataOleStreamable

		#region Variant from stream

		/// <summary>
		/// Each branch writes the ushort tag and then the value in BinaryWriter's native layout.
		/// The tests are exact type checks, so null and any unlisted type fall through to a lone
		/// varEmpty tag, which VariantFromStream returns as null.
		/// </summary>
		public static void VariantToStream(object o, BinaryWriter writer)
		{
			if (o is short)
			{
				writer.Write(varSmallint);
				writer.Write((short)o);
				return;
			}
			if (o is int)
			{
				writer.Write(varInteger);
				writer.Write((int)o);
				return;
			}
			if (o is float)
			{
				writer.Write(varSingle);
				writer.Write((float)o);
				return;
			}
			if (o is double)
			{
				writer.Write(varDouble);
				writer.Write((double)o);
				return;
			}
			if (o is decimal)
			{
				writer.Write(varCurrency);
				return;
			}
			// Dates travel as OLE Automation date doubles via ToOADate, and FromOADate restores
			// them on read.
			if (o is DateTime)
			{
				var dt = (DateTime)o;
				writer.Write(varDate);
				writer.Write(dt.ToOADate());
				return;
			}
			if (o is bool)
			{
				writer.Write(varBoolean);
				// True is 0xFFFF and false 0, the OLE VARIANT_BOOL convention; the reader treats
				// any nonzero value as true.
				ushort value = ((bool)o) ? (ushort)0xffff : (ushort)0;
				writer.Write(value);
				return;
			}
			if (o is sbyte)
			{
				writer.Write(varShortInt);
				writer.Write((sbyte)o);
				return;
			}
			if (o is byte)
			{
				writer.Write(varByte);
				writer.Write((byte)o);
				return;
			}
			if (o is ushort)
			{
				writer.Write(varWord);
				writer.Write((ushort)o);
				return;
			}
			if (o is uint)
			{
				writer.Write(varLongWord);
				writer.Write((uint)o);
				return;
			}
			if (o is long)
			{
				writer.Write(varInt64);
				writer.Write((long)o);
				return;
			}
			if (o is string)
			{
				// Strings reuse the 8-bit format with an Int32 length prefix.
				writer.Write(varOleStr);
				StringToStream8((string)o, writer);
				return;
			}
			writer.Write(varEmpty);

		}

		public static object VariantFromStream(BinaryReader reader)
		{
			// The tag selects how many payload bytes follow; varString is accepted and read like
			// varOleStr, though VariantToStream never writes it.
			var varType = reader.ReadUInt16();
			switch (varType)
			{
				case varEmpty:  // empty
					return null;
				case varNull:  // null
					return null;
				case varSmallint:
					return reader.ReadInt16();
				case varInteger:
					return reader.ReadInt32();
				case varSingle:
					return reader.ReadSingle();
				case varDouble:
					return reader.ReadDouble();
				case varCurrency:
					return 1m;
				case varDate:
					double dt = reader.ReadDouble();
					return DateTime.FromOADate(dt);
				case varBoolean:
					return reader.ReadUInt16() > 0;
				case varShortInt:
					return reader.ReadSByte();
				case varByte:
					return reader.ReadByte();
				case varWord:
					return reader.ReadUInt16();
				case varLongWord:
					return reader.ReadUInt32();
				case varInt64:
					return reader.ReadInt64();
				case varOleStr:
				case varString:
					return StringFromStream8(reader);
				default:
					throw new NotSupportedException("Unsupported OLE type " + varType);
			}
		}

		#endregion

		#endregion

		#region INPUT String Parsing
		/// <summary>
		/// Walks the text once; rows counts lines, and colls ends as the largest number of column
		/// separators on any line, not the number of columns. Example: "a\tb\nc\td" gives rows 2
		/// and colls 1. Empty text gives rows 1 and colls 0.
		/// </summary>
		public static void CountDimension(string text, out int rows, out int colls,
				string rowSeps = "\n\r", string colSeps = "\t")
		{
			bool isfirst = true;

			var len = text.Length;
			rows = 0;
			colls = 0;
			int maxColls = 0;

			for (int i = 0; i < len; i++)
			{
				if (colSeps.Contains(text[i]))
				{
					colls++;
					if (isfirst)
					{
						isfirst = false;
						rows++;
					}
				}
				else if (rowSeps.Contains(text[i]) || (len == i + 1))
				{
					// Also reached on the last character even when it is no separator, so the
					// final line is counted.
					maxColls = Math.Max(maxColls, colls);
					if (isfirst)
					{
						rows++;
					}
					isfirst = true;
					colls = 0;
				}
			}
			// When no line has a column separator, one more row is added.
			if (maxColls == 0)
			{
				rows++;
			}
			colls = maxColls;
		}

		/// <summary>
		/// Grid is indexed [column][row]. Runs of adjacent column separators collapse to one, as do
		/// runs of row separators, and control characters are dropped from cell text. Cells never
		/// reached stay null. Example: "a\t\tb\nc" with 2 rows and 2 columns gives [0][0]="a",
		/// [1][0]="b", [0][1]="c", [1][1]=null.
		/// </summary>
		public static string[][] LoadGridData(string text, int rows, int cols,
				string rowSeps = "\n\r", string collSeps = "\t")
		{
			var tableGrid = new string[cols][];
			for (int i = 0; i < cols; i++)
			{
				tableGrid[i] = new string[rows];
			}
			var sb = new StringBuilder();

			//skip trailing white spases
			//skip separators
			var currentRow = 0;
			var currentColl = 0;
			for (int i = 0; i < text.Length; i++)
			{
				char symbol = text[i];
				if (collSeps.Contains(symbol))
				{
					var j = i;
					while (j + 1 < text.Length && collSeps.Contains(text[j + 1]))
					{
						j++;
					}
					if (i != j)
					{
						i = j;
					}
					tableGrid[currentColl][currentRow] = sb.ToString();
					sb = new StringBuilder("");
					currentColl++;
				}
				else if (rowSeps.Contains(symbol) || i + 1 == text.Length)
				{
					var j = i;
					while (j + 1 < text.Length && rowSeps.Contains(text[j + 1]))
					{
						j++;
					}

					if (i != j)
					{
						i = j;
					}

					// The last character of the text is kept as cell text unless it is itself a
					// row separator.
					if ((i + 1 == text.Length) && !(rowSeps.Contains(symbol)))
					{
						sb.Append(symbol);
					}

					tableGrid[currentColl][currentRow] = sb.ToString();
					sb = new StringBuilder("");
					currentRow++;
					currentColl = 0;
				}
				else if (!Char.IsControl(symbol))
				{
					sb.Append(symbol);
				}
				// Stops once the expected row count is filled, ignoring any remaining text.
				if (currentRow >= rows)
				{
					break;
				}
			}

			return tableGrid;
		}

		/// <summary>
		/// Trims, in order, top rows, bottom rows, left columns and right columns whose cells are
		/// all null or empty, updating rows and cols; tableGrid becomes null whenever a pass finds
		/// no non-empty cell.
		/// </summary>
		public static void TrimGridData(ref string[][] tableGrid, ref int rows, ref int cols)
		{
			//trim by rows
			var newRows = rows;
			var found = false;
			// newRows becomes the index of the first row holding text; it stays equal to rows only
			// when every cell is empty.
			for (int i = 0; i < rows && !found; i++)
			{
				for (int j = 0; j < cols; j++)
				{
					if (tableGrid[j][i] != null)
					{
						if (tableGrid[j][i].Length > 0)
						{
							newRows = i;
							found = true;
							break;
						}
					}
				}
			}

			if (newRows == rows)
			{
				tableGrid = null;
				return;
			}

			// Example: 5 rows with text starting at row 2 leave 3 rows, and cell [c][0] takes old
			// [c][2].
			if (newRows > 0)
			{
				rows = rows - newRows;
				for (int i = 0; i < cols; i++)
				{
					for (var j = 0; j < rows; j++)
					{
						tableGrid[i][j] = tableGrid[i][j + newRows];
					}
					Array.Resize(ref tableGrid[i], rows);
				}
			}

			//trim by Bottom
			//find last non-empty row
			newRows = rows;
			found = false;
			for (int i = rows - 1; i >= 0 && !found; i--)
			{
				for (int j = 0; j < cols; j++)
				{
					if (tableGrid[j][i] != null)
					{
						if (tableGrid[j][i].Length > 0)
						{
							newRows = i;
							found = true;
							break;
						}
					}
				}
			}

			if (!found)
			{
				tableGrid = null;
				return;
			}

			// Keeps rows up to the last one with text; e.g. last text in row 3 of 6 resizes every
			// column to 4 rows.
			if (newRows < rows - 1)
			{
				rows = newRows + 1;
				for (var i = 0; i < cols; i++)
				{
					Array.Resize(ref tableGrid[i], rows);
				}
			}

			var newColl = cols;

			//trim by colls Left
			//find first non-empty col
			found = false;
			for (int i = 0; i < cols && !found; i++)
			{
				for (int j = 0; j < rows; j++)
				{
					if (tableGrid[i][j] != null)
					{
						if (tableGrid[i][j].Length > 0)
						{
							newColl = i;
							found = true;
							break;
						}
					}
				}
			}

			if (newColl == cols)
			{
				tableGrid = null;
				return;
			}

			// Whole column arrays are moved left, so the row arrays are reused rather than copied
			// cell by cell.
			if (newColl > 0)
			{
				//move oдnce to left and resize
				for (var i = 0; i < cols - newColl; i++)
				{
					tableGrid[i] = tableGrid[i + newColl];
				}
				cols = cols - newColl;
				Array.Resize(ref tableGrid, cols);
			}

			//find last non-empty col
			newColl = cols;
			found = false;
			for (int i = cols - 1; i >= 0 && !found; i--)
			{
				for (int j = 0; j < rows; j++)
				{
					if (tableGrid[i][j] != null)
					{
						if (tableGrid[i][j].Length > 0)
						{
							newColl = i;
							found = true;
							break;
						}
					}
				}
			}

			if (!found)
			{
				tableGrid = null;
				return;
			}

			// Drops columns after the last one with text by resizing the outer array.
			if (newColl < cols - 1)
			{
				cols = newColl + 1;
				Array.Resize(ref tableGrid, cols);
			}
		}

		/// <summary>
		/// Decides from labels tested by IsMass and IsAbundance at [0][0], [1][1], [0][1] and
		/// [1][0] (column, row), falling back to grid shape. Example: 2 columns by 5 rows with
		/// "Mass" at [0][0] and "Intensity" at [1][0] matches no label pair, so rows &gt; cols
		/// gives vertOrient true, and IsMass at [0][0] gives reverseColl false.
		/// </summary>
		public static void GetOrientation(string[][] tableGrid, int rows, int cols, 
				out bool vertOrient, out bool reverseColl)
		{

			// Square grids are settled by [0][0] first, then [1][1], guarded by rows > 1 so a 1x1
			// grid never reads beyond its only cell.
			if (rows == cols)
			{
				if (IsMass(tableGrid[0][0]))
				{
					vertOrient = true;
					reverseColl = false;
					return;
				}
				if (IsAbundance(tableGrid[0][0]))
				{
					vertOrient = true;
					reverseColl = true;
					return;
				}

				if (rows > 1 && IsMass(tableGrid[1][1]))
				{
					vertOrient = false;
					reverseColl = false;
					return;
				}
				if (rows > 1 && IsAbundance(tableGrid[1][1]))
				{
					vertOrient = false;
					reverseColl = true;
					return;
				}
				vertOrient = false;
				reverseColl = true;
				return;
			}

			if (rows == 1)
			{
				vertOrient = false;
			}
			else if (cols == 1)
			{
				vertOrient = true;
			}
			else if (IsMass(tableGrid[0][0]) && IsAbundance(tableGrid[1][1])
					|| IsMass(tableGrid[1][1]) && IsAbundance(tableGrid[0][0]))
			{
				vertOrient = true;
			}
			else if (IsMass(tableGrid[0][1]) && IsAbundance(tableGrid[1][0])
					|| IsMass(tableGrid[1][0]) && IsAbundance(tableGrid[0][1]))
			{
				vertOrient = false;
			}
			else
			{
				vertOrient = rows > cols;
			}
			if (vertOrient)
			{
				if (IsMass(tableGrid[0][0]) || cols > 1 && IsAbundance(tableGrid[1][1]))
				{
					reverseColl = false;
					return;
				}
				if (cols > 1 && IsMass(tableGrid[1][0]) || IsAbundance(tableGrid[0][1]))
				{
					reverseColl = false;
					return;
				}
				reverseColl = true;
				return;
			}

			if (rows > 1 && IsMass(tableGrid[0][1]) || IsAbundance(tableGrid[1][0]))
			{
				reverseColl = false;
				return;
			}
			if (rows > 1 && IsMass(tableGrid[1][1]) || IsAbundance(tableGrid[0][0]))
			{
				reverseColl = false;
				return;
			}
			if (rows > cols)
			{
				vertOrient = false;
			}
			reverseColl = true;
			return;
		}

		/// <summary>
		/// Uppercases and removes spaces, then checks only the first letter: " m/z" becomes "M/Z"
		/// and matches, "x" matches too; null or blank text is false.
		/// </summary>
		public static bool IsMass(string text)
		{
			if (text == null)
			{
				return false;
			}
			var sb = new StringBuilder(text.ToUpper());
			sb.Replace(" ", null);
			if (sb.Length == 0)
			{
				return false;
			}
			if (sb[0] == 'M')
			{
				return true;
			}
			return sb[0] == 'X';
		}

		public static bool IsAbundance(string text)
		{
			if (text == null)
			{
				return false;
			}
			var sb = new StringBuilder(text.ToUpper());
			sb.Replace(" ", null);
			if (sb.Length == 0)
			{
				return false;
			}
			if (sb[0] == 'Y' || sb[0] == 'I')
			{
				return true;
			}
			return sb[0] == 'A';
		}

		/// <summary>
		/// Counts leading cells down the first column (vertical) or along the first row until one
		/// whose string compares between "0" and "9". Example: ["Mass", "12.5"] gives 1.
		/// </summary>
		public static int CountSkipLines(string[][] tableGrid, bool vertOrient)
		{
			int index = 0;
			if (vertOrient)
			{
				while (tableGrid[0][index].CompareTo("0") < 0
					|| tableGrid[0][index].CompareTo("9") > 0)
				{
					index++;
				}
			}
			else
			{
				while (tableGrid[index][0].CompareTo("0") < 0
					|| tableGrid[index][0].CompareTo("9") > 0)
				{
					index++;
				}
			}
			return index;
		}

		#endregion

		/// <summary>
		/// The replacement of the text fragments
		/// </summary>
		/// <param name="text">Original string</param>
		/// <param name="oldSubStr">old substring</param>
		/// <param name="newSubStr">new substring</param>
		/// <returns>changed string</returns>
		public static string ReplaceText(string text, string oldSubStr, string newSubStr)
		{
			return ReplaceText(text, oldSubStr, newSubStr, 0);
		}

		/// <summary>
		/// Case-insensitive invariant search; each search resumes after the inserted text, so a
		/// replacement containing oldSubStr is not replaced again. Example: ("aXbx", "x", "xx")
		/// gives "axxbx", then resumes at 3 and gives "axxbxx".
		/// </summary>
		private static string ReplaceText(string text, string oldSubStr, string newSubStr, int startIndex)
		{
			var i = text.IndexOf(oldSubStr, startIndex, StringComparison.InvariantCultureIgnoreCase);
			if(i >= 0)
			{
				var newText = text.Substring(0, i) + newSubStr + text.Substring(i + oldSubStr.Length);
				return ReplaceText(newText, oldSubStr, newSubStr, i + newSubStr.Length);
			}
			return text;
		}

		#region Enum description

		/// <summary>
		/// Enum.GetName returns null for values that match no single named member, e.g. combined
		/// flags, and those fall back to ToString.
		/// </summary>
		public static string GetDescription(this Enum value)
		{
			Type type = value.GetType();
			string name = Enum.GetName(type, value);
			if (name != null)
			{
				FieldInfo field = type.GetField(name);
				if (field != null)
				{
					var attr = Attribute.GetCustomAttribute(field,
							typeof(DescriptionAttribute)) as DescriptionAttribute;
					if (attr != null)
					{
						return attr.Description;
					}
				}
			}
			return value.ToString();
		}

		/// <summary>
		/// Returns the EnumOrder Index when present, otherwise the numeric value; a member with
		/// value 3 and no attribute returns 3.
		/// </summary>
		public static int GetOrder(this Enum value)
		{
			Type type = value.GetType();
			string name = Enum.GetName(type, value);
			if (name != null)
			{
				FieldInfo field = type.GetField(name);
				if (field != null)
				{
					var attr = Attribute.GetCustomAttribute(field,
							typeof(EnumOrder)) as EnumOrder;
					if (attr != null)
					{
						return attr.Index;
					}
				}
			}
			return Convert.ToInt32(value);
		}

		#endregion

	}
}

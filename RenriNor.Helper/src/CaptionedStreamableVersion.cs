using System.IO;
using System.Text;
using RenriNor.Interfaces;

namespace RenriNor.Helper
{
    /// <summary>
    /// Stream header: a magic string (an Int32 count and ASCII bytes) followed by the main,
    /// secondary and patch numbers as Int32 values.
    /// Check results: 0 = same version, CompatibilityKey (1) = older version, -1 = newer version,
    /// 2 = the magic header does not match.
    /// </summary>
    public struct CaptionedStreamableVersion : ICaptionedStreamableVersion
    {
        private const int MaxHeaderLength = 1024;

        public CaptionedStreamableVersion(int mainVer, int secVer, int patch, string magicHeader)
            : this()
        {
            MainVer = mainVer;
            SecVer = secVer;
            Patch = patch;
            MagicHeader = magicHeader;
        }

        public CaptionedStreamableVersion(int mainVer, int secVer, int patch)
            : this(mainVer, secVer, patch, null)
        {
        }

        public int MainVer { get; private set; }
        public int SecVer { get; private set; }
        public int Patch { get; private set; }
        public int Revision { get { return Patch; } }
        public string MagicHeader { get; private set; }
        public bool IsMagicHeader { get { return !string.IsNullOrEmpty(MagicHeader); } }
        public int CompatibilityKey { get { return 1; } }

        public void Copy(IStreamableVersion source)
        {
            MainVer = source.MainVer;
            SecVer = source.SecVer;
            Patch = source.Patch;
        }

        public void SaveToStream(BinaryWriter writer)
        {
            if (IsMagicHeader) Helpers.StringToStream8(MagicHeader, writer);
            writer.Write(MainVer);
            writer.Write(SecVer);
            writer.Write(Patch);
        }

        public void LoadFromStream(BinaryReader reader)
        {
            if (IsMagicHeader) MagicHeader = Helpers.StringFromStream8(reader, MaxHeaderLength);
            MainVer = reader.ReadInt32();
            SecVer = reader.ReadInt32();
            Patch = reader.ReadInt32();
        }

        public void WriteStreamVersion(BinaryWriter writer, string magicHeader)
        {
            new CaptionedStreamableVersion(MainVer, SecVer, Patch, magicHeader).SaveToStream(writer);
        }

        public int CheckReadStreamVersion(BinaryReader reader, string magicHeader, out CaptionedStreamableVersion ver)
        {
            ver = new CaptionedStreamableVersion(0, 0, 0, magicHeader);
            if (!string.IsNullOrEmpty(magicHeader) && (reader.ReadInt32() != magicHeader.Length
                || Encoding.ASCII.GetString(reader.ReadBytes(magicHeader.Length)) != magicHeader))
                return 2;
            ver.MainVer = reader.ReadInt32();
            ver.SecVer = reader.ReadInt32();
            ver.Patch = reader.ReadInt32();
            var c = CompareTo(ver);
            return c == 0 ? 0 : c > 0 ? CompatibilityKey : -1;
        }

        public int CheckStreamVersion(BinaryReader reader, out CaptionedStreamableVersion ver)
        {
            return CheckReadStreamVersion(reader, MagicHeader, out ver);
        }

        int ICaptionedStreamableVersion.CheckStreamVersion(BinaryReader reader, out ICaptionedStreamableVersion ver)
        {
            CaptionedStreamableVersion v;
            var result = CheckStreamVersion(reader, out v);
            ver = v;
            return result;
        }

        /// <summary>
        /// The same main version, not older than the required one.
        /// </summary>
        public bool IsCompatibleVersion(StreamableVersion requiredVersion)
        {
            return MainVer == requiredVersion.MainVer && CompareTo(requiredVersion) >= 0;
        }

        public int CompareTo(IStreamableVersion other)
        {
            int result = MainVer.CompareTo(other.MainVer);
            if (result == 0) result = SecVer.CompareTo(other.SecVer);
            if (result == 0) result = Patch.CompareTo(other.Patch);
            return result;
        }

        public bool Equals(IStreamableVersion second)
        {
            return CompareTo(second) == 0;
        }

        public bool Equals(ICaptionedStreamableVersion second)
        {
            return CompareTo(second) == 0 && MagicHeader == second.MagicHeader;
        }

        public override bool Equals(object obj)
        {
            return obj is IStreamableVersion && Equals((IStreamableVersion)obj);
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}", MainVer, SecVer, Patch);
        }

        /// <summary>
        /// Compares the main and secondary numbers; the patch is tested apart as Revision.
        /// </summary>
        public static bool operator ==(CaptionedStreamableVersion a, CaptionedStreamableVersion b)
        {
            return a.MainVer == b.MainVer && a.SecVer == b.SecVer;
        }

        public static bool operator !=(CaptionedStreamableVersion a, CaptionedStreamableVersion b)
        {
            return !(a == b);
        }
    }
}

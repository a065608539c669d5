/*
 * Holds a three-part version number that can be parsed from text, ordered, compared, and written
 * to or read from a binary stream as three 32-bit integers. Equality, hashing and the == operators
 * all come down to CompareTo or the text form, so two values match only when all three parts do.
 */
using System;
using System.IO;

namespace RenriNor.Interfaces
{
  /// <summary>
  ///  Streamable version info.
  /// Compatible with BinaryReader/Writer.
  /// </summary>
  public struct StreamableVersion : IStreamableVersion, IComparable<IStreamableVersion>
  {
    public StreamableVersion(int mainVer, int secVer, int patch)
      : this()
    {
      MainVer = mainVer;
      SecVer = secVer;
      Patch = patch;
    }

    public StreamableVersion(string version)
      : this()
    {
      // Dots and spaces both split the text, so "2.3.1" and "2 3 1" each give three parts. Any
      // other count throws, and a non-numeric part makes Int32.Parse throw.
      string[] versionInfo = version.Split(new[] { '.', ' ' });
      if (versionInfo == null || versionInfo.Length != 3)
        throw new ArgumentException(string.Format("Argument {0} does not define valid version number. Valid version is string \"2.3.1\" or \"2 3 1\".", version));

      MainVer = Int32.Parse(versionInfo[0]);
      SecVer = Int32.Parse(versionInfo[1]);
      Patch = Int32.Parse(versionInfo[2]);
    }

    public int MainVer { get; set; }
    public int SecVer { get; set; }
    public int Patch { get; set; }

    public override string ToString() { return string.Format("{0}.{1}.{2}", MainVer, SecVer, Patch); }

    public override bool Equals(object obj)
    {
      // Only a boxed StreamableVersion can compare equal here; another IStreamableVersion
      // implementation returns false even with the same numbers.
      if (obj is StreamableVersion)
        return Equals((IStreamableVersion)(StreamableVersion)obj);

      return false;
    }

    public bool Equals(IStreamableVersion obj) { return  CompareTo(obj) == 0; }
    public override int GetHashCode() { return ToString().GetHashCode(); }

    public int CompareTo(IStreamableVersion other)
    {
      // Ordering is by MainVer, then SecVer, then Patch: 2.3.1 against 2.4.0 ties on 2, then 3 < 4
      // gives a negative result.
      int compareResult = MainVer.CompareTo(other.MainVer);
      if (compareResult == 0)
      {
        compareResult = SecVer.CompareTo(other.SecVer);
        if (compareResult == 0)
          compareResult = Patch.CompareTo(other.Patch);
      }
      return compareResult;
    }

    public void SaveToStream(BinaryWriter writer)
    {
      // Writes 12 bytes in the order LoadFromStream reads them back, so both methods must keep the
      // same order.
      writer.Write(MainVer);
      writer.Write(SecVer);
      writer.Write(Patch);
    }

    public void LoadFromStream(BinaryReader reader)
    {
      MainVer = reader.ReadInt32();
      SecVer = reader.ReadInt32();
      Patch = reader.ReadInt32();
    }

    public void Copy(IStreamableVersion source)
    {
      MainVer = source.MainVer;
      SecVer = source.SecVer;
      Patch = source.Patch;
    }

    public static bool operator ==(StreamableVersion a, StreamableVersion b) { return Equals(a, b); }
    public static bool operator !=(StreamableVersion a, StreamableVersion b) { return !Equals(a, b); }
  }
}

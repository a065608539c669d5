/*
 * Reads and writes a ShortMSSpectrum's peaks and metadata over binary readers and writers, for
 * several older layouts as well as the current one. SaveToStream writes a versioned header, then
 * metadata, id lists and peaks, in the same order that LoadFromStream4_1_0 reads them back.
 * LoadFromStream and LoadFromStream300310 check that header and pass the reader to a per-version
 * loader. PeaksFromStream and PeaksFromStream4_0__5_0 parse raw peak blocks that carry their own
 * version number or none. Each peak count read here goes through ReadPeakCount, which bounds it
 * before Count is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using RenriNor.Helper;
using RenriNor.Interfaces;
using RenriNor.Settings;
using RenriNor.MassFrontier.Tolerance;

namespace RenriNor.MassFrontier.MSSpectra.Generic
{
    public partial class ShortMSSpectrum<TPeak, TPeakList> : BaseMSSpectrum<TPeak, TPeakList>
        where TPeak : MSPeak, new()
        where TPeakList : class, IPeakArray<TPeak>, new()
    {
        #region Public Methods

        public virtual void PeaksFromStream(BinaryReader reader, bool clearContents)
        {
            if (clearContents) Clear();
            // The best-similarity state is reset even when clearContents is false, so a result
            // from earlier peaks never survives a reload.
            ClearBestSimilarity();

            var newVersion = reader.ReadUInt32();
            // Only block versions 9856 through 9860 are accepted, and the checks below are applied
            // to that range.
            if (newVersion > 9860 || newVersion < 9856)
            {
                throw new InvalidOperationException("Unsupported data version: " + newVersion);
            }
            // Within the accepted range this branch always runs, so a kind byte always comes
            // before the scan number.
            if (newVersion < 9864)
            {
                var spectrumKind = reader.ReadByte();
                SpectrumKind = (MSSpectrumKind)spectrumKind;
            }
            ScanNo = reader.ReadInt32();
            if (newVersion >= 9860)
            {
                var parentScansCount = reader.ReadInt32();
                // A negative count is reported as corrupt data rather than being used as a size.
                if (parentScansCount < 0)
                {
                    throw new InvalidDataException("Invalid parent scan count: " + parentScansCount);
                }
                ParentScansNo = new Ids();
            }
            else
            {
                ParentScansNo = null;
            }
            // Always taken in the accepted range; the four bytes are consumed so that the reader
            // sits at the peak count.
            if (newVersion < 9876)
            {
                var parentScanNo = reader.ReadInt32();
            }
            // One byte per peak is the minimum assumed when checking the count against the bytes
            // left in the stream.
            Count = ReadPeakCount(reader, 1);
            // The peak layout depends on the version: 9856 and 9860 each use their own reader, and
            // 9857 to 9859 use LoadPeaksFromStream.
            if (newVersion == 9856)
            {
                for (int i = 0; i < Count; i++)
                {
                    this[i].LoadFromStreamEx(reader);
                }
            }
            else if (newVersion == 9860)
            {
                for (int i = 0; i < Count; i++)
                {
                    this[i].LoadFromStreamEx_Delphi(reader);
                }
            }
            else
            {
                for (int i = 0; i < Count; i++)
                {
                    this[i].LoadPeaksFromStream(reader);
                }
            }
        }

        public bool PeaksFromStream4_0__5_0(BinaryReader reader, bool clearContents)
        {
            try
            {
                if (clearContents) Clear();
                uint recordCount;

                // This layout has no metadata, so fixed defaults are set: profile data, scan 1 and
                // no parent scans.
                SpectrumKind = MSSpectrumKind.Profile;
                ScanNo = 1;
                ParentScansNo = null;

                int i = 0;
                // Each peak takes at least 16 bytes here, one double for mass and one for
                // abundance.
                Count = ReadPeakCount(reader, 2 * sizeof(double));
                while (i < Count)
                {
                    // Values are stored column by column: every mass first, then every abundance.
                    Mass[i] = reader.ReadDouble();
                    i++;
                }
                i = 0;
                while (i < Count)
                {
                    Abund[i] = reader.ReadDouble();
                    i++;
                }
                i = 0;
                // Every peak starts as measured with zero accuracy, and the sparse records below
                // override single ion types.
                while (i < Count)
                {
                    Accuracy[i] = 0.0000;
                    IonType[i] = (ushort)MSPeakIonType.Measured;
                    i++;
                }

                recordCount = reader.ReadUInt32();
                // Each record is a 4-byte peak index followed by a 2-byte ion type.
                for (i = 1; i <= (long)(ulong)recordCount; i++)
                {
                    var index = reader.ReadUInt32();
                    var value = reader.ReadUInt16();
                    // Indexes are 1-based; with Count 5, index 5 sets slot 4, while 0 or 6 ends
                    // the load with false.
                    if (index < 1 || index > (uint)Count) return false;
                    IonType[(int)index - 1] = value;
                }

                return true;
            }
            catch
            {
                // Any read failure, such as a stream that ends early, becomes false, and the peaks
                // read so far stay in place.
                return false;
            }
        }

        public virtual void SaveToStream(BinaryWriter writer)
        {
            var v = Version;
            // The header goes first, because LoadFromStream checks it before reading any field.
            v.WriteStreamVersion(writer, ShortSpecMagicHeader);
            writer.Write(DbId);
            writer.Write((byte)SpectrumKind);
            writer.Write((int)Polarity);
            writer.Write((int)Analyzer);
            if (Precursor.HasValue)
            {
                // A flag byte of 1 says a precursor record follows, and 0 says none does.
                writer.Write((byte)1);
                Precursor.Value.SaveToStream(writer);
            }
            else writer.Write((byte)0);
            IonActivations.SaveToStream100(writer);
            MassRange.SaveToStream100(writer);
            writer.Write((int)Postprocessing);
            // The count is written even when there are no ids, so a reader always finds a length;
            // 0 means an empty list.
            writer.Write(HasIds ? Ids.Count() : 0);
            if (HasIds)
            {
                using (var enm = Ids.GetEnumerator())
                {
                    while (enm.MoveNext())
                    {
                        var i = enm.Current;
                        writer.Write(i);
                    }
                }
            }
            writer.Write(HasParentScansNo ? ParentScansNo.Count() : 0);
            if (HasParentScansNo)
            {
                using (var enm = ParentScansNo.GetEnumerator())
                {
                    while (enm.MoveNext())
                    {
                        var i = enm.Current;
                        writer.Write(i);
                    }
                }
            }
            // The peak count is written as a uint, which ReadPeakCount reads back.
            writer.Write((uint)Count);

            int k;

            k = 0;
            while (k < Count) this[k++].SaveToStreamEx(writer);
        }

        public virtual void SaveToStream(BinaryWriter writer, StreamableVersion requiredVersion)
        {
            var v = Version;
            // Nothing is written when the versions are incompatible, so the writer's position is
            // unchanged when the exception is thrown.
            if (v.IsCompatibleVersion(requiredVersion)) SaveToStream(writer);
            else throw new NotSupportedException(string.Format("Streaming to version {0} is not supported.", requiredVersion.ToString()));
        }

        public virtual void LoadFromStream(BinaryReader reader)
        {
            CaptionedStreamableVersion sv;
            var v = Version;
            var sver = v.CheckReadStreamVersion(reader, ShortSpecMagicHeader, out sv);
            // A zero result from the header check selects the newest loader; a result equal to
            // CompatibilityKey selects a loader by version and revision.
            if (sver == 0) LoadFromStream4_1_0(reader);
            else if (sver == Version.CompatibilityKey)
            {
                if (sv == ShortSpecInfo.Version_4_0 && sv.Revision == 0) LoadFromStream4_0_0(reader);
                else if (sv == ShortSpecInfo.Version_4_0 && sv.Revision == 2) LoadFromStream3_2_0(reader);
                else if (sv == ShortSpecInfo.Version_3_0 && sv.Revision == 0) LoadFromStream3_0_0(reader);
                else if (sv == ShortSpecInfo.Version_3_0 && sv.Revision == 0) LoadFromStream2_0_0(reader);
                else if (sv == ShortSpecInfo.Version_3_0 && sv.Revision == 1) LoadFromStream3_1_0(reader);
                else throw new InvalidOperationException("Unsupported data version: " + sv.ToString());
            }
            else if (sver < Version.CompatibilityKey) throw new InvalidOperationException("Unsupported data version: " + sv.ToString());
            else throw new InvalidOperationException("Unsupported stream: Error Code #" + sver.ToString());
        }

        #endregion

        #region Streaming

        internal void LoadFromStream300310(BinaryReader reader)
        {
            CaptionedStreamableVersion sv;
            var v = Version;
            var sver = v.CheckReadStreamVersion(reader, ShortSpecMagicHeader, out sv);
            // Unlike LoadFromStream, a zero result here goes to the 4.0.0 loader, and revision 0
            // of version 4.0 has no branch.
            if (sver == 0) LoadFromStream4_0_0(reader);
            else if (sver == Version.CompatibilityKey)
            {
                if (sv == ShortSpecInfo.Version_4_0 && sv.Revision == 2) LoadFromStream3_2_0(reader);
                else if (sv == ShortSpecInfo.Version_3_0 && sv.Revision == 0) LoadFromStream3_0_0(reader);
                else if (sv == ShortSpecInfo.Version_3_0 && sv.Revision == 0) LoadFromStream2_0_0(reader);
                else if (sv == ShortSpecInfo.Version_3_0 && sv.Revision == 1) LoadFromStream3_1_0(reader);
                else throw new InvalidOperationException("Unsupported data version: " + sv.ToString());
            }
            else if (sver < Version.CompatibilityKey) throw new InvalidOperationException("Unsupported data version: " + sv.ToString());
            else throw new InvalidOperationException("Unsupported stream: Error Code #" + sver.ToString());
        }

        protected void LoadFromStream4_1_0(BinaryReader reader)
        {
            int cnt;

            // Clear runs first, so any field that the stream leaves unset keeps its cleared value.
            Clear();
            DbId = reader.ReadInt32();
            SpectrumKind = (MSSpectrumKind)reader.ReadByte(); Polarity = (Polarity)reader.ReadInt32(); Analyzer = (Analyzer)reader.ReadInt32();
            if (reader.ReadByte() == 1)
            {
                var x = new XPositionInfo();
                x.LoadFromStream(reader);
                Precursor = x;
            }
            else
                Precursor = null;

            IonActivations.LoadFromStream100(reader);
            // MassRange.LoadFromStream100 returns a new range, which replaces the current one.
            this.MassRange = MassRange.LoadFromStream100(reader);
            Postprocessing = (Postprocessing)reader.ReadInt32();

            cnt = reader.ReadInt32();
            if (cnt > 0)
            {
                var lst = new List<int>();
                for (int i = 0; i < cnt; i++)
                {
                    var j = reader.ReadInt32();
                    // Ids that are zero or negative are dropped; for example, 0, 7, 3 keeps 7 and
                    // 3.
                    if (j > 0) lst.Add(j);
                }
                Ids = new Ids(lst);
                // ScanNo takes the first id that was kept, 7 in that example; if none were kept,
                // ScanNo is not changed.
                if (Ids.Count() > 0) ScanNo = Ids.First();
            }

            cnt = reader.ReadInt32();
            if (cnt > 0)
            {
                var lst = new List<int>();
                for (int i = 0; i < cnt; i++)
                {
                    var j = reader.ReadInt32();
                    if (j > 0) lst.Add(j);
                }
                ParentScansNo = new Ids(lst);
            }
            Count = ReadPeakCount(reader, 1);

            int k = 0;
            while (k < Count) this[k++].LoadFromStreamEx(reader);
        }

        private static int ReadPeakCount(BinaryReader reader, int minBytesPerPeak)
        {
            var count = reader.ReadUInt32();
            var stream = reader.BaseStream;
            // The product is computed as a long so it cannot overflow; with 1000 peaks at 16 bytes
            // and only 8000 bytes left, the count is rejected. Streams that cannot seek only get
            // the int.MaxValue check.
            if (count > int.MaxValue || (stream.CanSeek && (long)count * minBytesPerPeak > stream.Length - stream.Position))
                throw new InvalidDataException("Invalid peak count: " + count);
            return (int)count;
        }
        #endregion
    }
}

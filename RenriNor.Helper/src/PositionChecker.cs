/*
 * Frames binary data with a leading 64-bit length so a reader can verify or skip it. The writing
 * constructor reserves eight bytes that Dispose fills in by seeking back. The reading constructor
 * turns the length into an end position that Dispose checks, jumping there and optionally throwing
 * on mismatch.
 */
using System;
using System.IO;

namespace RenriNor.Helper
{
    public sealed class PositionChecker : IDisposable
    {
        private readonly long BegPos;
        private readonly long EndPos;
        private readonly BinaryReader Reader;
        private readonly BinaryWriter Writer;

        public PositionChecker(BinaryWriter writer)
        {
            Writer = writer;
            BegPos = Writer.BaseStream.Position;
            Writer.Write(-1L);
        }

        public PositionChecker(BinaryReader reader, bool throwException = true)
        {
            ThrowException = throwException;
            Reader = reader;
            // Position is read before ReadInt64, so the length counts the header: a block written
            // from 100 to 128 stores 28, giving EndPos 128.
            EndPos = Reader.BaseStream.Position + Reader.ReadInt64();
        }

        public bool ThrowException { get; set; }

        public bool CheckPosition()
        {
            return EndPos == Reader.BaseStream.Position;
        }

        public void Skip()
        {
            Reader.BaseStream.Position = EndPos;
        }

        public void Dispose()
        {
            if (Writer != null)
                DisposeWriter();
            else
                DisposeReader();
        }

        private void DisposeWriter()
        {
            var currPos = Writer.BaseStream.Position;
            var calcOffset = Writer.Seek((int) (BegPos - currPos), SeekOrigin.Current);
            Writer.Write(currPos - BegPos);
            // Restoring the position lets writing continue after the block.
            Writer.BaseStream.Position = currPos;
        }

        private void DisposeReader()
        {
            if (CheckPosition()) return;
            Skip();
            if (ThrowException)
                throw new IOException("Mismatch in data.");
        }
    }
}

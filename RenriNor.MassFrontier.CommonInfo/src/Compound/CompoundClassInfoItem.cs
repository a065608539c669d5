/*
 * Holds one compound class value for a list entry and raises a change notification only when the
 * value changes. It is streamed as a version header followed by the class stored as a nullable
 * int. Loading reads that value through the 1.0.0 layout only when the version check returns 0 and
 * leaves the value unchanged otherwise.
 */
using System;
using System.Collections.Generic;

using RenriNor.Helper;
using RenriNor.MassFrontier.CommonInfo.Base;

namespace RenriNor.MassFrontier.CommonInfo.Compound
{
    public class CompoundClassInfoItem : InfoReferenceValueBase
    {
        private CompoundClass _compoundClass;
        public CompoundClass CompoundClass
        {
            get
            {
                return _compoundClass;
            }
            set
            {
                // Equal assignments return early, so setting the same class twice raises no
                // CompoundClass notification.
                if (value == _compoundClass) return;

                _compoundClass = value;
                OnPropertyChanged("CompoundClass");
            }
        }

        public void Copy(CompoundClassInfoItem sourceItem)
        {
            CompoundClass = sourceItem.CompoundClass;
        }

        /// <summary>
        /// default(CompoundClass) is the enum's zero value, which is also what a null in the stream
        /// becomes when LoadFromStream_1_0_0 applies GetValueOrDefault.
        /// </summary>
        public bool IsEmpty()
        {
            return CompoundClass == default(CompoundClass);
        }
        protected override void CreateVersion()
        {
            Version = new CaptionedStreamableVersion(1, 0, 0, "CompoundClassInfoItem");
        }

        public override void SaveToStream(System.IO.BinaryWriter writer)
        {
            Version.SaveToStream(writer);

            using (new PositionChecker(writer))
            {
                // The enum is stored as its int number, which LoadFromStream_1_0_0 casts back to
                // CompoundClass.
                WriteNullable((int)CompoundClass, writer);
            }
        }

        public override void SaveToStream(System.IO.BinaryWriter writer, Interfaces.StreamableVersion requiredVersion)
        {
            // Only a request equal to this object's Version is written; any other version throws
            // ArgumentException and writes nothing.
            if (Version.Equals(requiredVersion))
            {
                SaveToStream(writer);
            }
            else
            {
                throw new ArgumentException(string.Format("Streaming to version {0} is not supported.", requiredVersion.ToString()));
            }
        }

        public override void LoadFromStream(System.IO.BinaryReader reader)
        {
            CaptionedStreamableVersion objectLoadedVersion;

            int streamVersion = Version.CheckStreamVersion(reader, out objectLoadedVersion);

            switch (streamVersion)
            {
                case 0:
                    LoadFromStream_1_0_0(reader);
                    break;
                default:
                    break;
            }
        }

        private void LoadFromStream_1_0_0(System.IO.BinaryReader reader)
        {
            using (new PositionChecker(reader, true))
            {
                CompoundClass = (CompoundClass)ReadIntNullable(reader).GetValueOrDefault();
            }
        }

    }
}

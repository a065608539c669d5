/*
 * Holds one organism number for a list entry and raises a change notification only on a real
 * change. It is written as a version header plus the number as a nullable int. It is read back
 * through the 1.0.0 layout when the version check returns 0, and a missing number is read as 0.
 */
using System;
using System.Collections.Generic;

using RenriNor.Helper;
using RenriNor.MassFrontier.CommonInfo.Base;

namespace RenriNor.MassFrontier.CommonInfo.Compound
{
    public class OrganismsInfoItem : InfoReferenceValueBase
    {
        private int _organism;
        public int Organism
        {
            get
            {
                return _organism;
            }
            set
            {
                if (value == _organism) return;

                _organism = value;
                OnPropertyChanged("Organism");
            }
        }

        protected override void CreateVersion()
        {
            Version = new CaptionedStreamableVersion(1, 0, 0, "OrganismsInfoItem");
        }

        public override void SaveToStream(System.IO.BinaryWriter writer)
        {
            Version.SaveToStream(writer);

            using (new PositionChecker(writer))
            {
                WriteNullable(this.Organism, writer);
            }
        }

        public override void SaveToStream(System.IO.BinaryWriter writer, Interfaces.StreamableVersion requiredVersion)
        {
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

            // Results other than 0 read nothing, so Organism keeps its previous value.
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
                // GetValueOrDefault turns a null in the stream into 0, which IsEmpty then reports
                // as empty.
                this.Organism = ReadIntNullable(reader).GetValueOrDefault();
            }
        }

        public void Copy(OrganismsInfoItem sourceItem)
        {
            // Copying goes through the setter, so the target raises Organism only if the number
            // differs.
            Organism = sourceItem.Organism;
        }

        public bool IsEmpty()
        {
            // Any value of 0 or below, including negatives such as -1, counts as no organism.
            return Organism <= 0;
        }

    }
}

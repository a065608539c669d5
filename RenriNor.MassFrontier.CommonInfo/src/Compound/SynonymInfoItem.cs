/*
 * Holds one synonym string for a list entry and notifies only when the text changes. Its declared
 * version is 1.1.0, while its record holds a single nullable string read by LoadFromStream_1_0_0
 * for two version check results.
 */
using System;

using RenriNor.Helper;
using RenriNor.MassFrontier.CommonInfo.Base;

namespace RenriNor.MassFrontier.CommonInfo.Compound
{
    public class SynonymInfoItem : InfoReferenceValueBase
    {
        private string _synonym;
        public string Synonym
        {
            get
            {
                return _synonym;
            }
            set
            {
                if (value == _synonym) return;

                _synonym = value;

                OnPropertyChanged("Synonym");
            }
        }

        public void Copy(SynonymInfoItem sourceItem)
        {
            // Strings are immutable, so the two items share the text without an edit to one
            // affecting the other.
            Synonym = sourceItem.Synonym;
        }

        public bool IsEmpty()
        {
            // Null, empty and whitespace-only synonyms all count as empty.
            return String.IsNullOrWhiteSpace(Synonym);
        }

        protected override void CreateVersion()
        {
            Version = new CaptionedStreamableVersion(1, 1, 0, "SynonymInfoItem");
        }

        public override void SaveToStream(System.IO.BinaryWriter writer)
        {
            Version.SaveToStream(writer);

            using (new PositionChecker(writer))
            {
                // The synonym is the whole payload after the version header, matching the single
                // read in LoadFromStream_1_0_0.
                WriteNullable(this.Synonym, writer);
            }
        }

        public override void SaveToStream(System.IO.BinaryWriter writer, Interfaces.StreamableVersion requiredVersion)
        {
            // Only a request equal to Version, declared here as 1.1.0, is written; any other
            // request throws ArgumentException.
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
                // 0 is the current version and 1 (CompatibilityKey) an older one; both share the
                // 1.0.0 layout. For other results Synonym is not changed.
                case 0:
                case 1:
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
                this.Synonym = ReadStringNullable(reader);
            }
        }
    }
}

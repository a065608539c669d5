/*
 * Represents one key/value pair of strings that raises change notifications and streams itself in
 * a versioned format. Setters notify only when the value actually differs, so copying or loading
 * identical strings stays silent. Saving writes the version header followed by the key and value
 * as nullable strings, and loading reads them back in the same order.
 */
using System;
using System.IO;

using RenriNor.Helper;
using RenriNor.Interfaces;
using RenriNor.MassFrontier.CommonInfo.Base;

namespace RenriNor.MassFrontier.CommonInfo.Common
{
    public class AdditionalInfoGroupItem : InfoReferenceValueBase
    {
        private string _key;
        private string _value;

        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                // String equality is ordinal, so a change of case alone still counts as a change
                // and notifies.
                if (value == _key)
                {
                    return;
                }
                _key = value;
                OnPropertyChanged("Key");
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (value == _value)
                {
                    return;
                }
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        public bool IsEmpty()
        {
            // Blank means null, empty or whitespace only, and one blank half is enough: Key "a"
            // with Value " " is empty.
            return string.IsNullOrWhiteSpace(Key) || string.IsNullOrWhiteSpace(Value);
        }

        public void Copy(AdditionalInfoGroupItem source)
        {
            this.Key = source.Key;
            this.Value = source.Value;
        }

        protected override void CreateVersion()
        {
            Version = new CaptionedStreamableVersion(1, 0, 0, "AdditionalInfoGroupItem");
        }

        public override void SaveToStream(BinaryWriter writer)
        {
            Version.SaveToStream(writer);
            using (new PositionChecker(writer))
            {
                // The order key then value must match LoadFromStream_1_0_0, which reads the same
                // two fields back.
                this.WriteNullable(Key, writer);
                this.WriteNullable(Value, writer);
            }
        }

        public override void SaveToStream(BinaryWriter writer, StreamableVersion requiredVersion)
        {
            if (Version.Equals(requiredVersion))
            {
                this.SaveToStream(writer);
            }
            else
            {
                throw new ArgumentException(string.Format("Streaming to version {0} is not supported.", requiredVersion));
            }
        }

        public override void LoadFromStream(BinaryReader reader)
        {
            CaptionedStreamableVersion lVersion;
            // For any version number other than 0, the current Key and Value are left as they
            // were.
            var versionNumber = Version.CheckStreamVersion(reader, out lVersion);
            if (versionNumber == 0)
            {
                LoadFromStream_1_0_0(reader);
            }
        }

        /// <summary>
        /// Actual implementation for loading data in Structure version 1.0.0
        /// </summary>
        private void LoadFromStream_1_0_0(BinaryReader reader)
        {
            using (new PositionChecker(reader, true))
            {
                // Assigning through the properties raises Key and Value change notifications
                // during loading.
                this.Key = ReadStringNullable(reader);
                this.Value = ReadStringNullable(reader);
            }
        }
    }
}

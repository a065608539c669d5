/*
 * Loads legacy binary records made of named groups, each holding an ordered list of values that
 * carry a name, a caption and a variant value. Each class's LoadFromStream asks its
 * CaptionedStreamableVersion to check the stream header, then sends the reader to the current
 * 1.1.0 layout or the older 1.0.0 layout, which reads strings through the Stream8 helpers instead
 * of Stream16. A group reads its own header, then for each stored value builds a value object
 * parented to itself and lets that value check its own version header. Values point back to their
 * group, and groups point to a DelphiInfos owner.
 */
using System.IO;
using RenriNor.Helper;

namespace RenriNor.MassFrontier.CommonInfo.OldFormatMappings
{
    public sealed class DelphiInfoValue
    {

        // Data version
        private const int InfoValueCurMainVer = 1;
        private const int InfoValueCurSecVer = 1;
        private const int InfoValueCurPatch = 0;
        private const string InfoValueMagicHeader = "RenriNor Info Value";




        /// <summary>
        /// Reaches the owner through two Parent hops, so it only works while the value's group has
        /// a non-null Parent.
        /// </summary>
        DelphiInfos Infos
        {
            get { return Parent.Parent; }
        }

        internal DelphiInfoValue(DelphiInfoGroup parent, string name, string caption, object value)
        {
            Parent = parent;
            Name = name;
            Caption = caption;
            Value = value;
            // Every new value starts with the current 1.1.0 descriptor, which CheckStreamVersion
            // compares the stream header against.
            Version = new CaptionedStreamableVersion(InfoValueCurMainVer, InfoValueCurSecVer, InfoValueCurPatch, InfoValueMagicHeader);
        }

        public string Name { get; private set; }

        public string Caption { get; private set; }

        public object Value { get; set; }

        public DelphiInfoGroup Parent { get; private set; }

        public CaptionedStreamableVersion Version { get; private set; }

        public void Clear()
        {
            Name = "";
            Caption = "";
            Value = null;
            // Version is reset here too, so a value whose Version was replaced by Copy goes back
            // to the current descriptor.
            Version = new CaptionedStreamableVersion(InfoValueCurMainVer, InfoValueCurSecVer, InfoValueCurPatch, InfoValueMagicHeader);
        }

        public void LoadFromStream(BinaryReader reader)
        {
            CaptionedStreamableVersion readerVersion;
            // A position of 0 selects the current layout. A position of 1 is accepted only when
            // the stream reports main version 1 and secondary version 0, so a 1.0.x record loads
            // and a 1.2 record throws NotSupportedException.
            int position = Version.CheckStreamVersion(reader, out readerVersion);

            if (position == 0)
            {
                LoadFromStream_1_1_0(reader);
                return;
            }

            if ((position == 1) && (readerVersion.MainVer == 1) && (readerVersion.SecVer == 0))
            {
                LoadFromStream_1_0_0(reader);
                return;
            }

            throw new System.NotSupportedException("Unsupported data version: "+readerVersion.ToString());
        }

        private void LoadFromStream_1_1_0(BinaryReader reader)
        {
            // Clearing first also resets Version; the name, caption and value are overwritten by
            // the reads that follow.
            Clear();

            Name = Helper.Helpers.StringFromStream16(reader);
            Caption = Helper.Helpers.StringFromStream16(reader);
            Value = Helper.Helpers.VariantFromStream(reader);
        }

        private void LoadFromStream_1_0_0(BinaryReader reader)
        {
            Clear();

            // Differs from the 1.1.0 reader only in the string helper used for name and caption;
            // the value is read the same way.
            Name = Helper.Helpers.StringFromStream8(reader);
            Caption = Helper.Helpers.StringFromStream8(reader);
            Value = Helper.Helpers.VariantFromStream(reader);
        }

        /// <summary>
        /// Value and Version are assigned rather than cloned, so reference-typed values are shared
        /// with the source; Parent is left unchanged.
        /// </summary>
        public void Copy(DelphiInfoValue val)
        {
            Name = val.Name;
            Caption = val.Caption;
            Version = val.Version;
            Value = val.Value;
        }
    }

    public class DelphiInfoGroup
    {

        // Data version
        private const int InfoGrpCurMainVer = 1;
        private const int InfoGrpCurSecVer = 1;
        private const int InfoGrpCurPatch = 0;
        private const string InfoGrpMagicHeader = "RenriNor Info Group";

        /// <summary>
        /// Keeps insertion order, and FindValue returns the earliest match.
        /// </summary>
        private readonly System.Collections.Generic.List<DelphiInfoValue> _values;

        internal DelphiInfoGroup(DelphiInfos parent, string name, string caption)
        {
            Parent = parent;
            Name = name;
            Caption = caption;
            _values = new System.Collections.Generic.List<DelphiInfoValue>();
            Version = new CaptionedStreamableVersion(InfoGrpCurMainVer, InfoGrpCurSecVer, InfoGrpCurPatch, InfoGrpMagicHeader);
        }

        public string Name { get; private set; }

        public string Caption { get; private set; }

        public DelphiInfos Parent { get; protected set; }

        public System.Collections.Generic.IEnumerable<DelphiInfoValue> Values
        {
            get { return _values; }
        }


        public CaptionedStreamableVersion Version { get; private set; }


        public void Clear()
        {
            Name = "";
            Caption = "";
            Version = new CaptionedStreamableVersion(InfoGrpCurMainVer, InfoGrpCurSecVer, InfoGrpCurPatch, InfoGrpMagicHeader);
            _values.Clear();
        }

        

        /// <summary>
        /// New entries are created with this group as their parent, then overwritten from the
        /// source, so copied values never point at the source group.
        /// </summary>
        public void Copy(DelphiInfoGroup group)
        {
            Clear();

            Name = group.Name;
            Caption = group.Caption;
            Version = group.Version;

            foreach (var val in group._values)
                AddValue(val.Name, val.Caption, val.Value).Copy(val);
            
        }

        public int Count
        {
            get { return _values.Count; }
        }

        public DelphiInfoValue this[int i]
        {
            get { return _values[i]; }
        }

        /// <summary>
        /// Linear, case-insensitive invariant-culture search on Name, or on Caption when byName is
        /// false; for example "mass" matches "MASS". Returns null when nothing matches.
        /// </summary>
        public DelphiInfoValue FindValue(string key, bool byName = true)
        {
            for (var i = 0; i < Count; i++)
            {
                DelphiInfoValue val = this[i];

                if (((byName) && (System.String.Compare(key, val.Name, System.StringComparison.InvariantCultureIgnoreCase) == 0)) ||
                    ((!byName) && (System.String.Compare(key, val.Caption, System.StringComparison.InvariantCultureIgnoreCase) == 0)))
                    return val;
            }
            return null;
        }

        public DelphiInfoValue AddValue(string name, string caption, object value)
        {
            var val = new DelphiInfoValue(this, name, caption, value);
            _values.Add(val);

            return val;
        }

        public void LoadFromStream(BinaryReader reader)
        {
            CaptionedStreamableVersion readerVersion;
            int position = Version.CheckStreamVersion(reader, out readerVersion);

            if (position == 0)
            {
                LoadFromStream_1_1_0(reader);
                return;
            }

            if ((position == 1) && (readerVersion.MainVer == 1) && (readerVersion.SecVer == 0))
            {
                LoadFromStream_1_0_0(reader);
                return;
            }

            throw new System.NotSupportedException("Unsupported data version: " + readerVersion.ToString());
        }

        private void LoadFromStream_1_1_0(BinaryReader reader)
        {
            Clear();

            // A leading Int32 is read and discarded before the name.
            reader.ReadInt32();
            Name = Helper.Helpers.StringFromStream16(reader);
            Caption = Helper.Helpers.StringFromStream16(reader);

            var count1 = reader.ReadInt32();
            for (var i = 0; i < count1; i++)
            {
                // A placeholder value parented to this group is loaded in place from the stream.
                var valusr = new DelphiInfoValue(this, "", "", 0);
                valusr.LoadFromStream(reader);

                // Because Clear emptied the list, only names read earlier in this same stream can
                // match. With "A"=5 then "A"=7 the first value is kept; a later entry replaces an
                // earlier one only when the earlier Value is null.
                var val = FindValue(valusr.Name);

                if (val != null && val.Value == null)
                {
                    val.Value = valusr.Value;
                }
                else if (val == null)
                {
                   // Unseen names are appended, so the list keeps stream order.
                   _values.Add(valusr);
                }
                
            }
        }

        private void LoadFromStream_1_0_0(BinaryReader reader)
        {
            Clear();

            reader.ReadInt32();
            Name = Helper.Helpers.StringFromStream8(reader);
            Caption = Helper.Helpers.StringFromStream8(reader);

            var count1 = reader.ReadInt32();
            for (var i = 0; i < count1; i++)
            {
                var valusr = new DelphiInfoValue(this, "", "", 0);
                valusr.LoadFromStream(reader);


                var val = FindValue(valusr.Name);

                // Applies the same duplicate rule as the 1.1.0 reader: new names are added, and an
                // existing entry is filled only when its Value is null.
                if (val == null)
                    _values.Add(valusr);
                else
                    if (val.Value == null)
                      val.Value = valusr.Value;
            }
        }




    }

}

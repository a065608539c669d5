using System;
using System.Collections.Generic;
using System.IO;
using RenriNor.Helper;
using RenriNor.MassFrontier.CommonInfo.Base;

namespace RenriNor.MassFrontier.CommonInfo
{
    /// <summary>
    /// Record made of its groups; the stream holds the version header, captioned with the record's
    /// type name, and then each group in the order of Groups.
    /// </summary>
    public abstract class GroupedCommonInfo<TCommonInfo> : CommonInfo<TCommonInfo>
        where TCommonInfo : CommonInfo<TCommonInfo>
    {
        private CommonInfoGroup[] groups;

        protected void SetGroups(params CommonInfoGroup[] infoGroups)
        {
            groups = infoGroups;
            RegisterEventHandlers();
        }

        public override IReadOnlyList<CommonInfoGroup> Groups
        {
            get { return groups; }
        }

        protected override void CreateVersion()
        {
            Version = new CaptionedStreamableVersion(1, 0, 0, typeof(TCommonInfo).Name);
        }

        public override void SaveToStream(BinaryWriter writer)
        {
            Version.SaveToStream(writer);
            foreach (var g in groups)
                g.SaveToStream(writer);
        }

        public override void LoadFromStream(BinaryReader reader)
        {
            CaptionedStreamableVersion streamVersion;
            if (Version.CheckStreamVersion(reader, out streamVersion) != 0)
                throw new NotSupportedException("Unsupported data version: " + streamVersion);
            foreach (var g in groups)
                g.LoadFromStream(reader);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using RenriNor.Helper;
using RenriNor.MassFrontier.CommonInfo.Base;
using RenriNor.MassFrontier.CommonInfo.Compound;

namespace RenriNor.MassFrontier.CommonInfo
{
    /// <summary>
    /// Record made of its groups; the stream holds the version header and then each group in
    /// the order of Groups.
    /// </summary>
    public class CompoundCommonInfo : CommonInfo<CompoundCommonInfo>
    {
        private readonly CommonInfoGroup[] groups;

        public CompoundCommonInfo()
        {
            Names = new CompoundNamesGroup();
            Identifiers = new CompoundIdentifiersGroup();
            Synonyms = new SynonymsGroup();
            References = new ReferencesGroup();
            groups = new CommonInfoGroup[] { Names, Identifiers, Synonyms, References };
            RegisterEventHandlers();
        }

        public CompoundNamesGroup Names { get; private set; }
        public CompoundIdentifiersGroup Identifiers { get; private set; }
        public SynonymsGroup Synonyms { get; private set; }
        public ReferencesGroup References { get; private set; }

        public override IReadOnlyList<CommonInfoGroup> Groups
        {
            get { return groups; }
        }

        protected override void CreateVersion()
        {
            Version = new CaptionedStreamableVersion(1, 0, 0, "CompoundCommonInfo");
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

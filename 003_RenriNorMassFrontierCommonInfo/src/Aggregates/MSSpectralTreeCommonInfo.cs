using System;
using System.Collections.Generic;
using System.IO;
using RenriNor.Helper;
using RenriNor.MassFrontier.CommonInfo.Base;
using RenriNor.MassFrontier.CommonInfo.Common;
using RenriNor.MassFrontier.CommonInfo.SpectralTree;

namespace RenriNor.MassFrontier.CommonInfo
{
    /// <summary>
    /// Record made of its groups; the stream holds the version header and then each group in
    /// the order of Groups.
    /// </summary>
    public class MSSpectralTreeCommonInfo : CommonInfo<MSSpectralTreeCommonInfo>
    {
        private readonly CommonInfoGroup[] groups;

        public MSSpectralTreeCommonInfo()
        {
            ChromatographicData = new ChromatographicDataGroup();
            Contributor = new ContributorInfoGroup();
            Curator = new CuratorGroup();
            InstrumentInfo = new InstrumentInfoGroup();
            SampleInfo = new SampleInfoGroup();
            SoftwareInfo = new SoftwareInfoGroup();
            AdditionalInfo = new AdditionalInfoGroup();
            groups = new CommonInfoGroup[] { ChromatographicData, Contributor, Curator, InstrumentInfo, SampleInfo, SoftwareInfo, AdditionalInfo };
            RegisterEventHandlers();
        }

        public ChromatographicDataGroup ChromatographicData { get; private set; }
        public ContributorInfoGroup Contributor { get; private set; }
        public CuratorGroup Curator { get; private set; }
        public InstrumentInfoGroup InstrumentInfo { get; private set; }
        public SampleInfoGroup SampleInfo { get; private set; }
        public SoftwareInfoGroup SoftwareInfo { get; private set; }
        public AdditionalInfoGroup AdditionalInfo { get; private set; }

        public override IReadOnlyList<CommonInfoGroup> Groups
        {
            get { return groups; }
        }

        protected override void CreateVersion()
        {
            Version = new CaptionedStreamableVersion(1, 0, 0, "MSSpectralTreeCommonInfo");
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

using System;
using System.Collections.Generic;
using System.IO;
using RenriNor.Helper;
using RenriNor.MassFrontier.CommonInfo.Base;
using RenriNor.MassFrontier.CommonInfo.Common;
using RenriNor.MassFrontier.CommonInfo.MSSpectrum;

namespace RenriNor.MassFrontier.CommonInfo
{
    /// <summary>
    /// Record made of its groups; the stream holds the version header and then each group in
    /// the order of Groups.
    /// </summary>
    public class MSSpectrumCommonInfo : CommonInfo<MSSpectrumCommonInfo>
    {
        private readonly CommonInfoGroup[] groups;

        public MSSpectrumCommonInfo()
        {
            FileInfo = new SpectrumFileInfoGroup();
            ScanInfo = new ScanInfoGroup();
            MsMsInfo = new MsMsInfoGroup();
            AdditionalInfo = new AdditionalInfoGroup();
            groups = new CommonInfoGroup[] { FileInfo, ScanInfo, MsMsInfo, AdditionalInfo };
            RegisterEventHandlers();
        }

        public SpectrumFileInfoGroup FileInfo { get; private set; }
        public ScanInfoGroup ScanInfo { get; private set; }
        public MsMsInfoGroup MsMsInfo { get; private set; }
        public AdditionalInfoGroup AdditionalInfo { get; private set; }

        public override IReadOnlyList<CommonInfoGroup> Groups
        {
            get { return groups; }
        }

        protected override void CreateVersion()
        {
            Version = new CaptionedStreamableVersion(1, 0, 0, "MSSpectrumCommonInfo");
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

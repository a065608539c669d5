using RenriNor.MassFrontier.CommonInfo.Common;
using RenriNor.MassFrontier.CommonInfo.SpectralTree;

namespace RenriNor.MassFrontier.CommonInfo
{
    public class MSSpectralTreeCommonInfo : GroupedCommonInfo<MSSpectralTreeCommonInfo>
    {
        public MSSpectralTreeCommonInfo()
        {
            ChromatographicData = new ChromatographicDataGroup();
            Contributor = new ContributorInfoGroup();
            Curator = new CuratorGroup();
            InstrumentInfo = new InstrumentInfoGroup();
            SampleInfo = new SampleInfoGroup();
            SoftwareInfo = new SoftwareInfoGroup();
            AdditionalInfo = new AdditionalInfoGroup();
            SetGroups(ChromatographicData, Contributor, Curator, InstrumentInfo, SampleInfo, SoftwareInfo, AdditionalInfo);
        }

        public ChromatographicDataGroup ChromatographicData { get; private set; }
        public ContributorInfoGroup Contributor { get; private set; }
        public CuratorGroup Curator { get; private set; }
        public InstrumentInfoGroup InstrumentInfo { get; private set; }
        public SampleInfoGroup SampleInfo { get; private set; }
        public SoftwareInfoGroup SoftwareInfo { get; private set; }
        public AdditionalInfoGroup AdditionalInfo { get; private set; }
    }
}

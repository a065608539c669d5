using RenriNor.MassFrontier.CommonInfo.Common;
using RenriNor.MassFrontier.CommonInfo.MSSpectrum;

namespace RenriNor.MassFrontier.CommonInfo
{
    public class MSSpectrumCommonInfo : GroupedCommonInfo<MSSpectrumCommonInfo>
    {
        public MSSpectrumCommonInfo()
        {
            FileInfo = new SpectrumFileInfoGroup();
            ScanInfo = new ScanInfoGroup();
            MsMsInfo = new MsMsInfoGroup();
            AdditionalInfo = new AdditionalInfoGroup();
            SetGroups(FileInfo, ScanInfo, MsMsInfo, AdditionalInfo);
        }

        public SpectrumFileInfoGroup FileInfo { get; private set; }
        public ScanInfoGroup ScanInfo { get; private set; }
        public MsMsInfoGroup MsMsInfo { get; private set; }
        public AdditionalInfoGroup AdditionalInfo { get; private set; }
    }
}

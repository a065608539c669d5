using RenriNor.MassFrontier.CommonInfo.Compound;

namespace RenriNor.MassFrontier.CommonInfo
{
    public class CompoundCommonInfo : GroupedCommonInfo<CompoundCommonInfo>
    {
        public CompoundCommonInfo()
        {
            Names = new CompoundNamesGroup();
            Identifiers = new CompoundIdentifiersGroup();
            Synonyms = new SynonymsGroup();
            References = new ReferencesGroup();
            SetGroups(Names, Identifiers, Synonyms, References);
        }

        public CompoundNamesGroup Names { get; private set; }
        public CompoundIdentifiersGroup Identifiers { get; private set; }
        public SynonymsGroup Synonyms { get; private set; }
        public ReferencesGroup References { get; private set; }
    }
}

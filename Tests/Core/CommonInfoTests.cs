using System.IO;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RenriNor.Helper;
using RenriNor.MassFrontier.CommonInfo;
using RenriNor.MassFrontier.CommonInfo.Compound;
using RenriNor.MassFrontier.CommonInfo.CuratorContributorSettings;
using RenriNor.MassFrontier.CommonInfo.OldFormatMappings;

namespace LibraryManager.Tests.Core
{
    [TestClass]
    public class CommonInfoTests
    {
        [TestMethod]
        public void MetadataRecordsCopyMergeAndRoundTrip()
        {
            var compound = new CompoundCommonInfo();
            compound.Names.CompoundName = "Caffeine";
            compound.Names.SystematicName = "1,3,7-Trimethylxanthine";
            compound.Identifiers.CAS = 58082;
            compound.Synonyms.Values.Add(new SynonymInfoItem { Synonym = "Guaranine" });
            Assert.IsTrue(compound.WasModified);

            var stream = new MemoryStream();
            compound.SaveToStream(new BinaryWriter(stream));
            stream.Position = 0;
            var loaded = new CompoundCommonInfo();
            loaded.LoadFromStream(new BinaryReader(stream));
            Assert.AreEqual("Caffeine", loaded.Names.CompoundName);
            Assert.AreEqual(58082L, loaded.Identifiers.CAS);
            Assert.AreEqual("Guaranine", loaded.Synonyms.Values.Single().Synonym);
            Assert.AreEqual(stream.Length, stream.Position);

            var other = new CompoundCommonInfo();
            other.Copy(loaded);
            other.Names.SystematicName = "Theine";
            loaded.MergeInfo(other);
            Assert.AreEqual("Caffeine", loaded.Names.CompoundName);
            Assert.IsNull(loaded.Names.SystematicName);

            var spectrum = new MSSpectrumCommonInfo();
            spectrum.FileInfo.RawFileName = "run1.raw";
            spectrum.ScanInfo.Rt = 1.5;
            stream = new MemoryStream();
            spectrum.SaveToStream(new BinaryWriter(stream));
            stream.Position = 0;
            var spectrumLoaded = new MSSpectrumCommonInfo();
            spectrumLoaded.LoadFromStream(new BinaryReader(stream));
            Assert.AreEqual("run1.raw", spectrumLoaded.FileInfo.RawFileName);
            Assert.AreEqual(1.5, spectrumLoaded.ScanInfo.Rt);

            stream.Position = 0;
            Assert.ThrowsException<System.NotSupportedException>(() => new MSSpectralTreeCommonInfo().LoadFromStream(new BinaryReader(stream)));

            var tree = new MSSpectralTreeCommonInfo();
            tree.ChromatographicData.Rt = 2.5;
            tree.Contributor.Institute = "Institute";
            tree.SampleInfo.PH = 7;
            stream = new MemoryStream();
            tree.SaveToStream(new BinaryWriter(stream));
            stream.Position = 0;
            var treeLoaded = new MSSpectralTreeCommonInfo();
            treeLoaded.LoadFromStream(new BinaryReader(stream));
            Assert.AreEqual(2.5, treeLoaded.ChromatographicData.Rt);
            Assert.AreEqual("Institute", treeLoaded.Contributor.Institute);
            Assert.AreEqual(7.0, treeLoaded.SampleInfo.PH);
            Assert.AreEqual(stream.Length, stream.Position);
        }

        [TestMethod]
        public void LegacyDelphiAndXmlMetadataAreImported()
        {
            var delphi = new DelphiInfos();
            delphi.AddGroup("Synonyms", "Synonyms").AddValue("Synonym", "Synonym", "<P>Guaranine</P><BR>Theine");
            delphi.AddGroup("Compound", "Compound").AddValue("BRN", "Beilstein", "17705");
            delphi.AddGroup("BiologicalActivity", "BiologicalActivity").AddValue("MetabolicPathwayKEGG", "KEGG", "C07481");
            var compound = new CompoundCommonInfo();
            compound.ReMapCompoundInfo(delphi);
            CollectionAssert.AreEqual(new[] { "Guaranine", "Theine" }, compound.Synonyms.Values.Select(v => v.Synonym).ToArray());
            Assert.AreEqual("17705", compound.References.OptionalReferences.Single().References.Single().Key);
            Assert.AreEqual("C07481", compound.References.KEGG.References.Single().Key);

            var ms2 = new DelphiInfos();
            ms2.AddGroup("MSMSInfo", "MSMSInfo").AddValue("IonActivation", "IonActivation", 1);
            int? scanNo;
            double? halfIsoWidth, nce;
            IonActivation ia;
            MapFromDelphiInfo.ReMapSpectrumInfo(new MSSpectrumCommonInfo(), ms2, out scanNo, out halfIsoWidth, out ia, out nce);
            Assert.AreEqual(IonActivation.CID, ia);

            const string xml = "<XmlSpectrumMetaData><FileInfo><RawFileName>run1.raw</RawFileName><AcquisitionDate>2020-05-01T10:00:00</AcquisitionDate></FileInfo>" +
                "<ScanInfo><Filter>FTMS + p ESI Full ms</Filter><ScanNumber>42</ScanNumber></ScanInfo>" +
                "<MsMsInfo><IonActivations><XmlIonActivationMetaData><Kind><Id>5</Id></Kind><NormalizedAmount>35</NormalizedAmount><AbsoluteAmount>20</AbsoluteAmount></XmlIonActivationMetaData></IonActivations>" +
                "<MassAnalyzer><Id>2</Id></MassAnalyzer></MsMsInfo></XmlSpectrumMetaData>";
            var spectrum = new MSSpectrumCommonInfo();
            IonActivations activations;
            Analyzer analyzer;
            int? scanNumber, parentScanNumber;
            spectrum.ReMapSpectrumInfo(xml, out activations, out analyzer, out scanNumber, out parentScanNumber);
            Assert.AreEqual("run1.raw", spectrum.FileInfo.RawFileName);
            Assert.AreEqual(2020, spectrum.FileInfo.AcquisitionDate.Value.Year);
            Assert.IsNull(spectrum.FileInfo.CreationDate);
            Assert.AreEqual("FTMS + p ESI Full ms", spectrum.ScanInfo.Filter);
            Assert.AreEqual(42, scanNumber);
            Assert.IsNull(parentScanNumber);
            Assert.AreEqual(Analyzer.FT, analyzer);
            Assert.AreEqual(IonActivation.Unknown, activations.Single().IonActivation);
            Assert.AreEqual(35.0, activations.Single().RelativeValue);
        }

        [TestMethod]
        public void CuratorAndContributorListsSerialiseWithTheirDefaults()
        {
            var curators = new[]
            {
                new ExtendedCuratorInfoItem { Caption = "Lab A", Link = "http://localhost/a", IsDefault = true },
                new ExtendedCuratorInfoItem { Caption = "Lab B", Link = "http://localhost/b" }
            }.ToList();
            var text = Serializer.Serialize(curators);
            var read = Serializer.Deserialize<System.Collections.Generic.List<ExtendedCuratorInfoItem>>(text);
            Assert.AreEqual("Lab A", read.Single(c => c.IsDefault).Caption);
            Assert.AreEqual("http://localhost/b", ExtendedCuratorInfoItem.GetCuratorInfoItem(read[1]).Link);

            var contributor = new ExtendedContributorInfoGroup { Institute = "Institute", Operator = "Op", IsDefault = true };
            var back = Serializer.Deserialize<System.Collections.Generic.List<ExtendedContributorInfoGroup>>(Serializer.Serialize(new[] { contributor }.ToList()));
            Assert.AreEqual("Op", ExtendedContributorInfoGroup.GetContributorInfoGroup(back.Single()).Operator);
        }
    }
}

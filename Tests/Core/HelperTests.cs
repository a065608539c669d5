using System;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RenriNor.Helper;
using RenriNor.MassFrontier.CommonInfo.Compound;

namespace LibraryManager.Tests.Core
{
    [TestClass]
    public class HelperTests
    {
        [TestMethod]
        public void OneDimensionalFiltersSmoothDifferentiateAndFindTheBaseline()
        {
            var quadratic = Enumerable.Range(0, 10).Select(i => (double)i * i).ToArray();
            var smoothed = new SavGolSmooth(2, 2, 2, 0).Process(quadratic);
            for (int i = 2; i < 8; i++)
                Assert.AreEqual(quadratic[i], smoothed[i], 1e-9);

            var line = Enumerable.Range(0, 10).Select(i => 3.0 * i).ToArray();
            new SavGolSmooth(2, 2, 2, 1).DirectSmooth(ref line);
            Assert.AreEqual(3.0, line[5], 1e-9);

            var spiked = new double[] { 1, 1, 1, 1, 1, 10, 1, 1, 1, 1 };
            CollectionAssert.AreEqual(Enumerable.Repeat(1.0, 10).ToArray(), new TopHatFilter(1, 1).Process(spiked));
            Assert.IsNull(new TopHatFilter(5, 5).Process(new double[] { 1, 2 }));

            Assert.AreEqual(2.5, new Median().Process(new double[] { 4, 1, 3, 2 }));
            Assert.AreEqual(3.0, new Median().Process(new double[] { 4, 1, 3, 2 }, 3));
        }

        [TestMethod]
        public void StatisticsAndGeometryUtilities()
        {
            Assert.AreEqual(3.5, Statistics.Median(new double[] { 8, 1, 4, 3 }));

            double a, b, sa2, sb2, r;
            Statistics.SimpleLinearRegression(new double[] { 0, 1, 2, 3 }, new double[] { 1, 3, 5, 7 }, out a, out b, out sa2, out sb2, out r);
            Assert.AreEqual(1.0, a, 1e-12);
            Assert.AreEqual(2.0, b, 1e-12);
            Assert.AreEqual(1.0, r, 1e-12);

            Assert.AreEqual(5.0, CompGeom.Distance(0, 0, 3, 4), 1e-12);
            Assert.AreEqual(1.0, CompGeom.Distance(1, 1, 0, 0, 2, 0), 1e-12);
            Assert.AreEqual(Math.Sqrt(2), CompGeom.Distance(3, 1, 0, 0, 2, 0), 1e-12);

            var ids = new Ids(new[] { 5, 3 });
            ids.Add(new Ids(4));
            Assert.AreEqual(3, ids.Count);
            Assert.IsTrue(ids.Contains(4));
        }

        [TestMethod]
        public void CompoundNamesAreCleanedOfRtfAndHtml()
        {
            var html = HTMLHelper.RtfToHtm(@"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0 Benzene\par}");
            StringAssert.Contains(html, "Benzene");
            Assert.AreEqual("", HTMLHelper.RtfToHtm("  "));
            Assert.AreEqual("H<sub>2</sub>O", HTMLHelper.StripTagsRegexWithoutSome("<font color=red>H<sub class=x>2</sub>O</font>"));
            Assert.AreEqual("<P>a</P><P>b</P>", HTMLHelper.RemoveLineBreak("<P>a<br></P><P>b<BR></P>"));
            Assert.AreEqual("α-pinene", HTMLHelper.ReplaceLetterToGreekChar("alpha-pinene"));
        }

        [TestMethod]
        public void StreamablesAreSavedAndLoadedByTypeName()
        {
            var item = new SynonymInfoItem { Synonym = "Theine" };
            var stream = new MemoryStream();
            Creation.SaveStreamable(item, new BinaryWriter(stream));
            stream.Position = 0;
            var loaded = (SynonymInfoItem)Creation.LoadStreamable(new BinaryReader(stream));
            Assert.AreEqual("Theine", loaded.Synonym);

            stream = new MemoryStream();
            Helpers.StringToStream16(typeof(string).AssemblyQualifiedName, new BinaryWriter(stream));
            stream.Position = 0;
            Assert.ThrowsException<TypeLoadException>(() => Creation.LoadStreamable(new BinaryReader(stream)));
        }

        [TestMethod]
        public void IonActivationListsMergeCompareAndFormat()
        {
            var first = new IonActivations();
            first.Add(IonActivation.CID, 35, 20);
            var second = new IonActivations();
            second.Add(IonActivation.CID, 35, 20);
            second.Add(IonActivation.HCD, 30, 25);

            first.Union(second);
            Assert.AreEqual(2, first.Count);
            Assert.IsFalse(first.HasSingleValue);
            Assert.AreEqual(0, first.CompareTo(second));
            var third = new IonActivations();
            third.Add(IonActivation.CID, 40);
            Assert.AreEqual(3, IonActivations.Merge(first, third).Count);
            Assert.AreEqual(2, first.Count);

            var stream = new MemoryStream();
            first.SaveToStream100(new BinaryWriter(stream));
            stream.Position = 0;
            var loaded = new IonActivations();
            loaded.LoadFromStream100(new BinaryReader(stream));
            Assert.AreEqual(0, loaded.CompareTo(first));
        }
    }
}

using System.IO;
using System.Text;
using BrimerelValvovia.CommonCore.MolFileReader;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LibraryManager.Tests.Algorithms
{
    [TestClass]
    public class MolFileTests
    {
        // Phenol, hydrogens implicit: a six-ring with three double bonds and an OH.
        private const string Phenol =
            "phenol\n  test\n\n" +
            "  7  7  0  0  0  0  0  0  0  0999 V2000\n" +
            "    1.2124    0.7000    0.0000 C   0  0  0  0  0  0  0  0  0  0  0  0\n" +
            "    1.2124   -0.7000    0.0000 C   0  0  0  0  0  0  0  0  0  0  0  0\n" +
            "    0.0000   -1.4000    0.0000 C   0  0  0  0  0  0  0  0  0  0  0  0\n" +
            "   -1.2124   -0.7000    0.0000 C   0  0  0  0  0  0  0  0  0  0  0  0\n" +
            "   -1.2124    0.7000    0.0000 C   0  0  0  0  0  0  0  0  0  0  0  0\n" +
            "    0.0000    1.4000    0.0000 C   0  0  0  0  0  0  0  0  0  0  0  0\n" +
            "    0.0000    2.8000    0.0000 O   0  0  0  0  0  0  0  0  0  0  0  0\n" +
            "  1  2  2  0\n  2  3  1  0\n  3  4  2  0\n  4  5  1  0\n  5  6  2  0\n  6  1  1  0\n  6  7  1  0\n" +
            "M  END\n";

        private static void AssertPhenol(MolFile molFile)
        {
            molFile.CalculateResultData(0);
            Assert.AreEqual("C6.H6.O1.", molFile.CalculateFormula);
            Assert.AreEqual(94.041865, molFile.WeightOfComposition, 1e-5);
            Assert.AreEqual(4, molFile.CountOfRings, "ring plus three double bonds");
        }

        [TestMethod]
        public void ReadsWritesBackAndComputesFormulaWeightAndRdb()
        {
            var path = Path.GetTempFileName();
            try
            {
                using (var molFile = new MolFile())
                {
                    Assert.IsTrue(molFile.ReadMolFile(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(Phenol)))));
                    AssertPhenol(molFile);
                    Assert.IsTrue(molFile.WriteMolFile(path));
                }
                Assert.AreEqual("  7  7  0  0  0  0  0  0  0  0999 V2000", File.ReadAllLines(path)[3]);
                using (var again = new MolFile())
                {
                    Assert.IsTrue(again.ReadMolFile(path));
                    AssertPhenol(again);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [TestMethod]
        public void IsotopeAndChargeColumnsChangeWeightAndHydrogenCount()
        {
            // 13C-methylammonium: mass difference +1 on C, charge code 3 (+1) on N.
            const string methylammonium =
                "ion\n  test\n\n" +
                "  2  1  0  0  0  0  0  0  0  0999 V2000\n" +
                "    0.0000    0.0000    0.0000 C   1  0  0  0  0  0  0  0  0  0  0  0\n" +
                "    1.4700    0.0000    0.0000 N   0  3  0  0  0  0  0  0  0  0  0  0\n" +
                "  1  2  1  0\n" +
                "M  END\n";
            using (var molFile = new MolFile())
            {
                Assert.IsTrue(molFile.ReadMolFile(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(methylammonium)))));
                molFile.CalculateResultData(0);
                Assert.AreEqual(6, molFile.CountOfHAtoms, "five from valences plus one for the charge");
                Assert.AreEqual("C1.H6.N1.", molFile.CalculateFormula);
                Assert.AreEqual(13.003354839 + 6 * 1.007825037 + 14.003074008, molFile.WeightOfComposition, 1e-9);
            }
        }

        [TestMethod]
        public void ReadsV3000FileAndStructureWithoutCarbon()
        {
            const string ethanol =
                "ethanol\n  test\n\n" +
                "  0  0  0     0  0            999 V3000\n" +
                "M  V30 BEGIN CTAB\nM  V30 COUNTS 3 2 0 0 0\n" +
                "M  V30 BEGIN ATOM\nM  V30 1 C 0 0 0 0\nM  V30 2 C 1.54 0 0 0\nM  V30 3 O 2.31 1.33 0 0\nM  V30 END ATOM\n" +
                "M  V30 BEGIN BOND\nM  V30 1 1 1 2\nM  V30 2 1 2 3\nM  V30 END BOND\n" +
                "M  V30 END CTAB\nM  END\n";
            using (var molFile = new MolFile())
            {
                Assert.IsTrue(molFile.ReadMolFile(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(ethanol)))));
                molFile.CalculateResultData(0);
                Assert.AreEqual("C2.H6.O1.", molFile.CalculateFormula);
            }

            const string hydroxylamine =
                "hydroxylamine\n  test\n\n" +
                "  2  1  0  0  0  0  0  0  0  0999 V2000\n" +
                "    0.0000    0.0000    0.0000 N   0  0  0  0  0  0  0  0  0  0  0  0\n" +
                "    1.4000    0.0000    0.0000 O   0  0  0  0  0  0  0  0  0  0  0  0\n" +
                "  1  2  1  0\nM  END\n";
            using (var molFile = new MolFile())
            {
                Assert.IsTrue(molFile.ReadMolFile(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(hydroxylamine)))));
                molFile.CalculateResultData(0);
                Assert.AreEqual("H3.N1.O1.", molFile.CalculateFormula);
            }
        }
    }
}

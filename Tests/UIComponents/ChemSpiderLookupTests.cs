using System.Collections.Generic;
using BrimerelValvovia.UIComponents.ChemSpider;
using ChemSpiderStandIn;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LibraryManager.Tests.UIComponents
{
    [TestClass]
    public class ChemSpiderLookupTests
    {
        private static readonly Compound[] Compounds =
        {
            new Compound { CommonName = "Caffeine", Formula = "C_{8}H_{10}N_{4}O_{2}", InChIKey = "RYYVLZVUVIJVGH-UHFFFAOYSA-N", SMILES = "Cn1cnc2c1c(=O)n(C)c(=O)n2C", MonoisotopicMass = 194.080376, Mol2D = "caffeine\n\n  2  1\nM  END" },
            new Compound { CommonName = "Theobromine", Formula = "C_{7}H_{8}N_{4}O_{2}", InChIKey = "YAPQBXQYLJRXSA-UHFFFAOYSA-N", SMILES = "Cn1cnc2c1c(=O)[nH]c(=O)n2C", MonoisotopicMass = 180.064726, Mol2D = "theobromine\n\n  1  0\nM  CHG  1   1   1\nM  END" }
        };

        [TestMethod]
        public void LookupByInChIKeyAndFormulaReturnsTheStandInRecords()
        {
            using (ChemSpiderServer server = new ChemSpiderServer(Compounds))
            {
                ChemSpiderService service = new ChemSpiderService { BaseAddress = server.BaseAddress };

                List<ChemSpiderResult> byKey = service.StartSimpleSearchAsyncByInchiorSmilesKeyHttpClient("YAPQBXQYLJRXSA-UHFFFAOYSA-N", null, null, null, 5);
                Assert.AreEqual(1, byKey.Count);
                Assert.AreEqual("Theobromine", byKey[0].CommonName);
                Assert.AreEqual(2, byKey[0].ChemSpiderID);
                Assert.AreEqual("C7H8N4O2", byKey[0].Formula);
                Assert.AreEqual("Cn1cnc2c1c(=O)[nH]c(=O)n2C", byKey[0].Smiles);
                Assert.AreEqual(180.064726, byKey[0].MonoisotopicMass, 1e-9);
                Assert.AreEqual("#theobromine\n\n  1  0\nM  CHG  1   1   1\nM  END", byKey[0].Mol2D);

                // A lookup that finds nothing gives null, not an empty list.
                Assert.IsNull(service.StartSimpleSearchAsyncByInchiorSmilesKeyHttpClient(null, null, null, "C8H10", 5));
            }
        }
    }
}

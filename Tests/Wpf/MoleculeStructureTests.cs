using System.IO;
using System.Linq;
using System.Text;
using BrimerelValvovia.CommonCore.WpfMOLFileIO;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LibraryManager.Tests.Wpf
{
    [TestClass]
    public class MoleculeStructureTests
    {
        // Acetic acid, CH3-C(=O)-OH, bond length 1, as a structure record holds it.
        private const string AceticAcid =
            "acetic acid\n  test\n\n" +
            "  4  3  0  0  0  0  0  0  0  0999 V2000\n" +
            "    0.0000    0.0000    0.0000 C   0  0  0  0  0  0  0  0  0  0  0  0\n" +
            "    0.8660    0.5000    0.0000 C   0  0  0  0  0  0  0  0  0  0  0  0\n" +
            "    1.7320    0.0000    0.0000 O   0  0  0  0  0  0  0  0  0  0  0  0\n" +
            "    0.8660    1.5000    0.0000 O   0  0  0  0  0  0  0  0  0  0  0  0\n" +
            "  1  2  1  0  0  0  0\n  2  3  1  0  0  0  0\n  2  4  2  0  0  0  0\n" +
            "M  END\n";

        [TestMethod]
        public void StructureIsPlacedTopDownWithBondSidesAndImplicitHydrogens()
        {
            var molFile = new MolFileLibrary();
            Assert.IsTrue(molFile.ReadMolFile(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(AceticAcid)))));
            var builder = new MoleculeStructureBuilder(molFile);

            // As the structure converter does: bounds scaled to 28 pixels per bond.
            StructPlotRectangle bounds = builder.FindMoleculeBounds();
            bounds.Right = bounds.Left + bounds.Width * 28;
            bounds.Bottom = bounds.Top + bounds.Height * 28;
            builder.ProcessData(bounds);
            var atoms = builder.ScaledData().ToList();

            // The carbonyl oxygen, highest in the file, is at the top; the methyl at the bottom.
            Assert.AreEqual(0, atoms[3].YPos, 0.01);
            Assert.AreEqual(42, atoms[0].YPos, 0.01);
            Assert.AreEqual(48.5, atoms[2].XPos, 0.01);
            Assert.IsTrue(atoms[3].HasConnectionBelow && !atoms[3].HasConnectionAbove && !atoms[3].HasConnectionLeft);
            Assert.IsTrue(atoms[1].HasConnectionLeft && atoms[1].HasConnectionRight && atoms[1].HasConnectionAbove && atoms[1].HasConnectionBelow);

            string postfix;
            Assert.AreEqual("H", atoms[0].GetHydrogen(out postfix));
            Assert.AreEqual("\u2083", postfix);
            Assert.AreEqual(string.Empty, atoms[1].GetHydrogen(out postfix));
            Assert.AreEqual("H", atoms[2].GetHydrogen(out postfix));
            Assert.AreEqual(string.Empty, postfix);
            Assert.AreEqual(string.Empty, atoms[3].GetHydrogen(out postfix));

            builder.MoveFirst();
            Assert.IsTrue(builder.MoveNext() && builder.MoveNext());
            Assert.AreEqual(BondType.Double, builder.BondType);
            Assert.AreSame(atoms[3], builder.SecondPoint);
            Assert.IsFalse(builder.MoveNext());
        }
    }
}

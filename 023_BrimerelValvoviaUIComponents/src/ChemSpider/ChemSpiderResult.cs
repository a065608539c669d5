using System;
using System.Windows.Media;

namespace BrimerelValvovia.UIComponents.ChemSpider
{
    public class ChemSpiderResult
    {
        public String CommonName { get; set; }

        public String Formula { get; set; }

        public int ChemSpiderID { get; set; }

        public String InChIKey { get; set; }

        public String Mol2D { get; set; }

        public Double MonoisotopicMass { get; set; }

        public String Smiles { get; set; }

        public int Results { get; set; }

        public ImageSource ImagePath { get; set; }

        /// <summary>
        /// Returns a shallow copy, so the copy shares the same ImageSource and strings as the
        /// original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}

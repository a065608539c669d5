/*
 * Data holder for one ChemSpider compound hit: name, formula, identifiers, mass, structure
 * strings, result count and a rendered image.
 */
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

        private object imagePath;

        /// <summary>
        /// Held as an object so that the class loads without the WPF assemblies.
        /// </summary>
        public ImageSource ImagePath
        {
            get { return (ImageSource)imagePath; }
            set { imagePath = value; }
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the same string and image references as
        /// the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}

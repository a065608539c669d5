using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Properties;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LibraryManager.Tests.UIComponents
{
    /// <summary>
    /// The rows of the maintain screen's filter pop-up, whose error flags block the filter.
    /// </summary>
    [TestClass]
    public class FilterRowTests
    {
        [TestMethod]
        public void RowErrorsFollowTheCategory()
        {
            MultiFilterClass row = new MultiFilterClass { SelectedFilter = true };
            Assert.IsTrue(row.Criterion1Error);

            row.SelectedFilterCategory = Resources.MaintDraw_RecordGrid_Precursormz;
            row.FilterValue1 = "abc";
            Assert.IsTrue(row.Criterion1Error);
            Assert.AreEqual(Resources.MultiFilter_PrecursorValidation, row.ValidationMsg);

            row.FilterValue1 = "195.09";
            Assert.IsFalse(row.Criterion1Error);
            Assert.IsTrue(row.Criterion2Error);
            row.FilterValue2 = "0.01";
            Assert.IsFalse(row.Criterion2Error);

            row.SelectedFilterCategory = Resources.MaintDraw_RecordGrid_CompoundClass;
            row.FilterValue1 = null;
            Assert.IsFalse(row.Criterion1Error || row.Criterion2Error);
        }
    }
}

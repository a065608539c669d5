/*
 * Exercises NestedFilter, whose FilterType string decides which numeric value (collision energy,
 * retention time, precursor mass, or a min/max retention time pair) FilterValue1 and FilterValue2
 * mirror, and which error and enable flags are raised. Most tests set one property and read it
 * back. The others drive FilterType, the value strings and the counters to check how they feed
 * each other. A fresh instance is built before each test, so no state carries between tests.
 * Within VerifyProperty_FilterType, though, each step starts from the state the earlier steps
 * left, so reordering its blocks changes what is being checked.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Properties;

namespace LibrarySearchUnitTests
{
  [TestClass]
  public class NestedFilterTests
  {
    /// <summary>
    /// Reassigned in Initialize before every test method, so each test sees a newly constructed
    /// filter.
    /// </summary>
    private NestedFilter nestedFilter;

    [TestInitialize]
    public void Initialize()
    {
      nestedFilter = new NestedFilter();
    }

    [TestMethod]
    public void VerifyProperty_ID()
    {
      // A plain round-trip: the setter stores the value and the getter returns it unchanged, with
      // no FilterType-dependent side effect checked here.
      nestedFilter.ID = 1024;
      Assert.AreEqual(1024, nestedFilter.ID);
    }

    [TestMethod]
    public void VerifyProperty_PrecursorCounter()
    {
      nestedFilter.PrecursorCounter = 123;
      Assert.AreEqual(123, nestedFilter.PrecursorCounter);
    }

    [TestMethod]
    public void VerifyProperty_CollisionEnergyCounter()
    {
      nestedFilter.CollisionEnergyCounter = 123;
      Assert.AreEqual(123, nestedFilter.CollisionEnergyCounter);
    }

    [TestMethod]
    public void VerifyProperty_MinRtCounter()
    {
      nestedFilter.MinRtCounter = 123;
      Assert.AreEqual(123, nestedFilter.MinRtCounter);
    }

    [TestMethod]
    public void VerifyProperty_MaxRtCounter()
    {
      nestedFilter.MaxRtCounter = 123;
      Assert.AreEqual(123, nestedFilter.MaxRtCounter);
    }

    [TestMethod]
    public void VerifyProperty_FilterType()
    {
      //Code Coverage when null is set to object
      nestedFilter.FilterType = null;
      // With a null or empty type the value selector stays disabled; the test only requires that
      // neither assignment throws and that EnableValueType remains false.
      Assert.IsFalse(nestedFilter.EnableValueType);

      //Code Coverage when "" is set to object
      nestedFilter.FilterType = "";
      Assert.IsFalse(nestedFilter.EnableValueType);

      // when "Compound Class" is set to object
      nestedFilter.FilterType = "Compound Class";
      // A recognised type marks the filter as changed; for "Compound Class" neither criterion is
      // flagged as in error.
      Assert.IsTrue(nestedFilter.IsValueChanged);
      Assert.IsFalse(nestedFilter.Criterion1Error);
      Assert.IsFalse(nestedFilter.Criterion2Error);

      // when "Scan Filter" is set to object
      nestedFilter.FilterType = "Scan Filter";
      // "Scan Filter" raises only the first criterion's error flag and leaves the second clear.
      Assert.IsTrue(nestedFilter.Criterion1Error);
      Assert.IsFalse(nestedFilter.Criterion2Error);

      // when "Collision Energy" is set to object
      nestedFilter.FilterType = "Collision Energy";
      // The counter picks which backing value FilterValue1 shows: at 5 it is the text of
      // CollisionEnergyTemp, at 1 the text of CollisionEnergy, both as formatted by
      // double.ToString().
      nestedFilter.CollisionEnergyCounter = 5;
      Assert.AreEqual(nestedFilter.FilterValue1, nestedFilter.CollisionEnergyTemp.ToString());
      nestedFilter.CollisionEnergyCounter = 1;
      Assert.AreEqual(nestedFilter.FilterValue1, nestedFilter.CollisionEnergy.ToString());

      // when "Retention Time" is set to object
      nestedFilter.FilterType = "Retention Time";
      // For retention time the test only checks that a counter of 4 is stored; at 1, FilterValue1
      // holds the text of RetentionTime.
      nestedFilter.RetentionTimeCounter = 4;
      Assert.AreEqual(4, nestedFilter.RetentionTimeCounter);
      nestedFilter.RetentionTimeCounter = 1;
      Assert.AreEqual(nestedFilter.FilterValue1, nestedFilter.RetentionTime.ToString());

      // when "Precursor m/z" is set to object
      nestedFilter.FilterType = "Precursor m/z";
      // Same pattern as collision energy: a counter of 4 shows PrecursorMassTemp and a counter of
      // 1 shows PrecursorMass.
      nestedFilter.PrecursorCounter = 4;
      Assert.AreEqual(nestedFilter.FilterValue1, nestedFilter.PrecursorMassTemp.ToString());
      nestedFilter.PrecursorCounter = 1;
      Assert.AreEqual(nestedFilter.FilterValue1, nestedFilter.PrecursorMass.ToString());

      // when "Retention time range" is set to object
      nestedFilter.FilterType = "Retention time range";
      // The range type has a separate counter for each end, and both ends are compared against
      // FilterValue1; each counter switches between the Temp value at 4 and the stored value at 1.
      nestedFilter.MinRtCounter = 4;
      Assert.AreEqual(nestedFilter.FilterValue1, nestedFilter.MinRTTemp.ToString());
      nestedFilter.MinRtCounter = 1;
      Assert.AreEqual(nestedFilter.FilterValue1, nestedFilter.MinRT.ToString());
      nestedFilter.MaxRtCounter = 4;
      Assert.AreEqual(nestedFilter.FilterValue1, nestedFilter.MaxRTTemp.ToString());
      nestedFilter.MaxRtCounter = 1;
      Assert.AreEqual(nestedFilter.FilterValue1, nestedFilter.MaxRT.ToString());

      // when "Fragmentation Mode" is set to object
      nestedFilter.FilterType = "Fragmentation Mode";
      // Switching to "Fragmentation Mode" fills FilterValue1 with the fixed text "Match" and
      // leaves the second criterion without an error.
      Assert.AreEqual(nestedFilter.FilterValue1, "Match");
      Assert.IsFalse(nestedFilter.Criterion2Error);

      // The same type is assigned a second time; after this assignment the value selector is
      // expected to be enabled.
      nestedFilter.FilterType = "Fragmentation Mode";
      Assert.IsTrue(nestedFilter.EnableValueType);
    }

    [TestMethod]
    public void VerifyProperty_FilterValue1()
    {
      // The counter is captured first so the check is relative to whatever value the constructor
      // left, not to an assumed starting number.
      int previousCounter = nestedFilter.PrecursorCounter;
      nestedFilter.FilterType = "Precursor m/z";
      // A non-numeric string is written on purpose: under "Precursor m/z" it raises
      // PrecursorCounter by exactly 3, for example from n to n + 3.
      nestedFilter.FilterValue1 = "Collision Energy";
      Assert.AreEqual(nestedFilter.PrecursorCounter, previousCounter + 3);

      previousCounter = nestedFilter.MinRtCounter;
      nestedFilter.FilterType = "Retention time range";
      // Under the range type the same text raises MinRtCounter by 3, so FilterValue1 maps to the
      // lower bound.
      nestedFilter.FilterValue1 = "Collision Energy";
      Assert.AreEqual(nestedFilter.MinRtCounter, previousCounter + 3);

      ////Code Coverage when null is set to object
      nestedFilter.FilterValue1 = null;
      Assert.IsFalse(nestedFilter.Criterion1Error);
    }

    [TestMethod]
    public void VerifyProperty_FilterValue2()
    {
      // The assertion compares MinRtCounter with the MaxRtCounter value read here plus 2, so its
      // outcome depends on both counters' starting values.
      int previousCounter = nestedFilter.MaxRtCounter;
      nestedFilter.FilterType = "Retention time range";
      nestedFilter.FilterValue2 = "Collision Energy";
      Assert.AreEqual(nestedFilter.MinRtCounter, previousCounter + 2);

      //Code Coverage when null is set to object
      nestedFilter.FilterValue2 = null;
      Assert.IsFalse(nestedFilter.Criterion2Error);
    }

    [TestMethod]
    public void VerifyProperty_IsFilterChecked()
    {
      //false case
      nestedFilter.IsFilterChecked = false;
      Assert.IsTrue(nestedFilter.FilterType == String.Empty);
      Assert.IsTrue(nestedFilter.FilterValue1 == String.Empty);
      Assert.IsTrue(nestedFilter.FilterValue2 == String.Empty);
      Assert.IsNull(nestedFilter.FilterFields);
      Assert.IsFalse(nestedFilter.EnableFilterType);
      Assert.IsFalse(nestedFilter.Criterion1Error);
      Assert.IsFalse(nestedFilter.Criterion2Error);

      //true case
      nestedFilter.IsFilterChecked = true;
      Assert.IsTrue(nestedFilter.EnableFilterType);
      Assert.IsTrue(nestedFilter.Criterion1Error);
      Assert.IsTrue(nestedFilter.Criterion2Error);
    }

    [TestMethod]
    public void VerifyProperty_EnableFilterType()
    {
      //true case
      nestedFilter.EnableFilterType = true;
      Assert.IsTrue(nestedFilter.EnableFilterType);

      //false case
      nestedFilter.EnableFilterType = false;
      Assert.IsFalse(nestedFilter.EnableFilterType);
    }

    [TestMethod]
    public void VerifyProperty_IsAmuVisible()
    {
      //true case
      nestedFilter.IsAmuVisible = true;
      Assert.IsTrue(nestedFilter.IsAmuVisible);

      //false case
      nestedFilter.IsAmuVisible = false;
      Assert.IsFalse(nestedFilter.IsAmuVisible);
    }

    [TestMethod]
    public void VerifyProperty_IsPpmVisible()
    {
      //true case
      nestedFilter.IsPpmVisible = true;
      Assert.IsTrue(nestedFilter.IsPpmVisible);

      //false case
      nestedFilter.IsPpmVisible = false;
      Assert.IsFalse(nestedFilter.IsPpmVisible);
    }

    [TestMethod]
    public void VerifyProperty_IsMmuVisible()
    {
      //true case
      nestedFilter.IsMmuVisible = true;
      Assert.IsTrue(nestedFilter.IsMmuVisible);

      //false case
      nestedFilter.IsMmuVisible = false;
      Assert.IsFalse(nestedFilter.IsMmuVisible);
    }

    [TestMethod]
    public void VerifyProperty_EnableValueType()
    {
      //true case
      nestedFilter.EnableValueType = true;
      Assert.IsTrue(nestedFilter.EnableValueType);

      //false case
      nestedFilter.EnableValueType = false;
      Assert.IsFalse(nestedFilter.EnableValueType);
    }

    [TestMethod]
    public void VerifyProperty_FilterFields()
    {
      // The test requires the getter to return the assigned list itself, so an Add through the
      // property is visible on the next read.
      nestedFilter.FilterFields = new List<string>();
      Assert.IsNotNull(nestedFilter.FilterFields);
      nestedFilter.FilterFields.Add("Field1");
      Assert.AreEqual(nestedFilter.FilterFields[0], "Field1");
    }

    [TestMethod]
    public void VerifyProperty_PrecursorMass()
    {
      // Exact == on doubles holds here because the same literal is stored and read back without
      // arithmetic.
      nestedFilter.PrecursorMass = 12.234;
      Assert.IsTrue(nestedFilter.PrecursorMass == 12.234);

      // Once the type is "Precursor m/z", setting PrecursorMass also rewrites FilterValue1 with
      // its text.
      nestedFilter.FilterType = "Precursor m/z";
      nestedFilter.PrecursorMass = 12.234;
      Assert.AreEqual(nestedFilter.FilterValue1, nestedFilter.PrecursorMass.ToString());
    }

    [TestMethod]
    public void VerifyProperty_PrecursorMassTemp()
    {
      nestedFilter.PrecursorMassTemp = 12.234;
      Assert.IsTrue(nestedFilter.PrecursorMassTemp == 12.234);
    }

    [TestMethod]
    public void VerifyProperty_CollisionEnergyTemp()
    {
      nestedFilter.CollisionEnergyTemp = 12.234;
      Assert.IsTrue(nestedFilter.CollisionEnergyTemp == 12.234);
    }

    [TestMethod]
    public void VerifyProperty_RetentionTimeTemp()
    {
      nestedFilter.RetentionTimeTemp = 12.234;
      Assert.IsTrue(nestedFilter.RetentionTimeTemp == 12.234);
    }

    [TestMethod]
    public void VerifyProperty_CollisionEnergy()
    {
      nestedFilter.CollisionEnergy = 12.234;
      Assert.IsTrue(nestedFilter.CollisionEnergy == 12.234);

      // Here the value is set before the type; switching the type copies the existing
      // CollisionEnergy into FilterValue1.
      nestedFilter.FilterType = "Collision Energy";
      Assert.AreEqual(nestedFilter.FilterValue1, nestedFilter.CollisionEnergy.ToString());
    }

    [TestMethod]
    public void VerifyProperty_RetentionTime()
    {
      nestedFilter.RetentionTime = 12.234;
      Assert.IsTrue(nestedFilter.RetentionTime == 12.234);

      nestedFilter.FilterType = "Retention Time";
      Assert.AreEqual(nestedFilter.FilterValue1, nestedFilter.RetentionTime.ToString());
    }

    [TestMethod]
    public void VerifyProperty_MinRT()
    {
      nestedFilter.MinRT = 12.234;
      Assert.IsTrue(nestedFilter.MinRT == 12.234);

      // Choosing the range type writes MinRT into FilterValue1.
      nestedFilter.FilterType = "Retention time range";
      Assert.AreEqual(nestedFilter.FilterValue1, nestedFilter.MinRT.ToString());
    }

    [TestMethod]
    public void VerifyProperty_MinRTTemp()
    {
      nestedFilter.MinRTTemp = 12.234;
      Assert.IsTrue(nestedFilter.MinRTTemp == 12.234);
    }

    [TestMethod]
    public void VerifyProperty_MaxRT()
    {
      nestedFilter.MaxRT = 12.234;
      Assert.IsTrue(nestedFilter.MaxRT == 12.234);

      nestedFilter.FilterType = "Retention time range";
      // For the range type, MaxRT lands in FilterValue2, the second criterion.
      Assert.AreEqual(nestedFilter.FilterValue2, nestedFilter.MaxRT.ToString());
    }

    [TestMethod]
    public void VerifyProperty_MaxRTTemp()
    {
      nestedFilter.MaxRTTemp = 12.234;
      Assert.IsTrue(nestedFilter.MaxRTTemp == 12.234);
    }

    [TestMethod]
    public void VerifyProperty_Criterion1Error()
    {
      //true case
      nestedFilter.Criterion1Error = true;
      Assert.IsTrue(nestedFilter.Criterion1Error);

      //false case
      nestedFilter.Criterion1Error = false;
      Assert.IsFalse(nestedFilter.Criterion1Error);
    }

    [TestMethod]
    public void VerifyProperty_Criterion2Error()
    {
      //true case
      nestedFilter.Criterion2Error = true;
      Assert.IsTrue(nestedFilter.Criterion2Error);

      //false case
      nestedFilter.Criterion2Error = false;
      Assert.IsFalse(nestedFilter.Criterion2Error);
    }

    [TestMethod]
    public void VerifyProperty_IsValueChanged()
    {
      //true case
      nestedFilter.IsValueChanged = true;
      Assert.IsTrue(nestedFilter.IsValueChanged);

      //false case
      nestedFilter.IsValueChanged = false;
      Assert.IsFalse(nestedFilter.IsValueChanged);
    }

    [TestMethod]
    public void VerifyProperty_ValidationMsg()
    {
      nestedFilter.ValidationMsg = "";
      Assert.IsTrue(nestedFilter.ValidationMsg == String.Empty);
      // The setter stores the message exactly as given, trailing space included.
      nestedFilter.ValidationMsg = Resources.MultiFilter_RangeFilterValidation + " ";
      Assert.AreEqual(nestedFilter.ValidationMsg, Resources.MultiFilter_RangeFilterValidation + " ");
    }
  }
}

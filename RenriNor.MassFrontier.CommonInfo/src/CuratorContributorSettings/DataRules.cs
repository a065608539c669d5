/*
 * Holds the synonym rule sets that SynonymsSettings reads and writes as one XML document. These
 * are replacement and conversion pairs, good and bad synonyms per compound, user edits, and
 * several value-only lists.
 */
using System.Collections.Generic;
using RenriNor.MassFrontier.CommonInfo.Compound;
using RenriNor.MassFrontier.CommonInfo.SpectralTree;

namespace RenriNor.MassFrontier.CommonInfo.CuratorContributorSettings
{
  public class DataRules
  {
    /// <summary>
    /// No list is initialized, so a new DataRules has every list null. That includes the one
    /// SynonymsSettings returns on each failure path, so code reading these lists must check for
    /// null.
    /// </summary>
    public List<Replace> Replaces { get; set; }
    public List<AutoConversion> AutoConversions { get; set; }
    //GoodListSyns
    public List<GoodItem> GoodListSyns { get; set; }
    //BadListSyns
    public List<BadItem> BadListSyns { get; set; }
    public List<UserEdit> UserEdits { get; set; }
    //PubChemBadList
    public List<PubChemBad> PubChemBadList { get; set; }
    public List<ChemSpiderBad> ChemSpiderBadList { get; set; }
    public List<BlackItem> BlackList { get; set; }
    /// <summary>
    /// Each nested type is a plain pair or a single string with a public parameterless constructor
    /// and settable properties, which XmlSerializer needs to round-trip it.
    /// </summary>
    public class Replace
    {
      public string Value { get; set; }
      public string ReplaceValue { get; set; }
    }
    public class AutoConversion
    {
      public string Value { get; set; }
      public string ConversionValue { get; set; }
    }
    public class GoodItem
    {
      public string Compound { get; set; }
      public string GoodSynonym { get; set; }
    }
    public class BadItem
    {
      public string Compound { get; set; }
      public string BadSynonym { get; set; }
    }
    public class UserEdit
    {
      public string Value { get; set; }
      public string ReplaceValue { get; set; }
    }
    public class PubChemBad
    {
      public string Value { get; set; }
    }
    public class ChemSpiderBad
    {
      public string Value { get; set; }
    }
    public class BlackItem
    {
      public string Value { get; set; }
    }
  }
}

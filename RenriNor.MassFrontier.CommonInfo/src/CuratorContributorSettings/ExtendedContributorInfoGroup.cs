/*
 * Adds an IsDefault flag to ContributorInfoGroup so the saved contributor list can mark a default
 * entry, and converts between the base and extended forms by copying the seven shared properties.
 */
using RenriNor.MassFrontier.CommonInfo.SpectralTree;
using RenriNor.MassFrontier.XmlMetaData;

namespace RenriNor.MassFrontier.CommonInfo.CuratorContributorSettings
{
  public class ExtendedContributorInfoGroup:ContributorInfoGroup
  {
    /// <summary>
    /// Parameterless constructor required by XmlSerializer when reading the contributor file.
    /// </summary>
    public ExtendedContributorInfoGroup()
    {}
    /// <summary>
    /// The result is a plain ContributorInfoGroup, so IsDefault is dropped.
    /// </summary>
    public static ContributorInfoGroup GetContributorInfoGroup(ExtendedContributorInfoGroup i)
    {
      return new ContributorInfoGroup
      {
        Address = i.Address,
        Email = i.Email,
        Institute = i.Institute,
        Operator = i.Operator,
        ShortCut = i.ShortCut,
        Url = i.Url,
        AcquisitionDate = i.AcquisitionDate
      };
    }
    public ExtendedContributorInfoGroup(ContributorInfoGroup i)
    {
      Address = i.Address;
      Email = i.Email;
      Institute = i.Institute;
      Operator = i.Operator;
      ShortCut = i.ShortCut;
      Url = i.Url;
      AcquisitionDate = i.AcquisitionDate;
    }
    public bool IsDefault { get; set; }
  }
}

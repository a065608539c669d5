/*
 * Adds an IsDefault flag to CuratorInfoItem and copies Caption and Link between the base and
 * extended forms. Converting back to CuratorInfoItem drops the flag.
 */
using RenriNor.MassFrontier.CommonInfo.SpectralTree;
using RenriNor.MassFrontier.XmlMetaData;

namespace RenriNor.MassFrontier.CommonInfo.CuratorContributorSettings
{
  public class ExtendedCuratorInfoItem : CuratorInfoItem
  {
    public ExtendedCuratorInfoItem()
    {}
    public ExtendedCuratorInfoItem(CuratorInfoItem i)
    {
      Caption = i.Caption;
      Link = i.Link;
    }
    public static CuratorInfoItem GetCuratorInfoItem(ExtendedCuratorInfoItem i)
    {
      return new CuratorInfoItem
      {
        Caption = i.Caption,
        Link = i.Link
      };
    }
    public bool IsDefault { get; set; }
  }
}

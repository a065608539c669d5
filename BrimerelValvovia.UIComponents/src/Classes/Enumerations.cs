namespace BrimerelValvovia.UIComponents.Classes
{
	/// <summary>
	/// Compound fields that ChemSpider can fill, as stored in FillCompoundMetaDataParams.
	/// </summary>
	public enum CompoundMetadataField
	{
		Compound = 0,
		Formula = 1,
		InChiKey = 2,
		SmileDesc = 3
	}

	/// <summary>
	/// Work spaces published on AddWorkSpaceEvent.
	/// </summary>
	public enum WorkSpace
	{
		MaintainVisualize = 1
	}
}

namespace BrimerelValvovia.UIComponents.Classes
{
	/// <summary>
	/// One row of the resolve-conflicts grid.
	/// </summary>
	public class ResolveConflictInfo
	{
		public bool ChemSpider { get; set; }
		public ulong DbKey { get; set; }
		public string Compound { get; set; }
		public string Formula { get; set; }
		public string InChiKey { get; set; }
		public string SmilesDescription { get; set; }
		public string Structure { get; set; }
	}
}

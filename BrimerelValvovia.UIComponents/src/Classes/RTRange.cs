namespace BrimerelValvovia.UIComponents.Classes
{
	/// <summary>
	/// Retention-time window of a compound-list entry; IsValid stays false until a window is found.
	/// </summary>
	public class RTRange
	{
		public double RtFrom { get; set; }
		public double RtTo { get; set; }
		public bool IsValid { get; set; }
	}
}

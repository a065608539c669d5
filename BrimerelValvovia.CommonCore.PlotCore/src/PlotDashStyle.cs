namespace BrimerelValvovia.CommonCore.PlotCore {
	/// <summary>
	/// Describes a dash pattern used in drawing lines, for pen objects for example.
	/// </summary>
	public class PlotDashStyle {

		/// <summary>
		/// Returns solid style dash pattern - no parameters.
		/// </summary>
		public static PlotDashStyle Solid {
			// A new instance is built on every call, so callers may change it freely. An empty
			// array is not a null one, so Solid never equals a style whose Dashes is null.
			get { return new PlotDashStyle() { Dashes = new double[0], Offset = 0 }; }
		}

		/// <summary>
		/// Gets or sets the offset associated with the dash pattern.
		/// </summary>
		public double Offset { get; set; }

		/// <summary>
		/// Gets or sets the array of double values defining a dash pattern.
		/// Values specify the series of dashes and gaps for the dash style.
		/// The size of the array determines how many dashes there are in the pattern.
		/// </summary>
		public double[] Dashes { get; set; }

		/// <summary>
		/// Override comparison operator for PlotDashStyle objects.
		/// </summary>
		/// <param name="first">First PlotDashStyle object.</param>
		/// <param name="second">Second PlotDashStyle object.</param>
		/// <returns>True if the two objects are equal.</returns>
		public static bool operator == (PlotDashStyle first, PlotDashStyle second) {
			// Casting to object makes these reference checks, so they do not call this operator
			// again and recurse without end.
			if ((object)first == null) {
				if ((object)second == null) {
					return true;
				}
				return false;
			}
			if ((object)second == null) {
				return false;
			}
			// Offsets must match exactly, with no tolerance.
			if (first.Offset != second.Offset) {
				return false;
			}
			return first.SameDashes(second);
		}

		/// <summary>
		/// Override comparison operator for PlotDashStyle objects.
		/// </summary>
		/// <param name="first">First PlotDashStyle object.</param>
		/// <param name="second">Second PlotDashStyle object.</param>
		/// <returns>True if the two objects differ.</returns>
		public static bool operator != (PlotDashStyle first, PlotDashStyle second) {
			return !(first == second);
		}

		/// <summary>
		/// Computes the hash code for this object.
		/// </summary>
		/// <returns>The 32 bit number you need.</returns>
		public override int GetHashCode() {
			// Equal styles share Offset and Dashes length, so they always hash alike. Example:
			// Offset 1.25 with 3 dashes gives 12 + 3 = 15.
			return (int)(Offset * 10) + (Dashes == null ? 0 : Dashes.Length);
		}

		/// <summary>
		/// Determines whether the passed in object equals this object.
		/// </summary>
		/// <param name="obj">The object to compare to.</param>
		/// <returns>True if they are equal.</returns>
		public override bool Equals(object obj) {
			if (obj == null) {
				return false;
			}
			PlotDashStyle ds = obj as PlotDashStyle;
			// This calls the overloaded operator, which is true here only when ds is null.
			if (ds == null) {
				return false;
			}
			return this == ds;
		}

		/// <summary>
		/// Internal utility to compare the dash patterns of the two objects.
		/// </summary>
		/// <param name="second">The style to compare against.</param>
		/// <returns>True if they have the same dashes.</returns>
		private bool SameDashes(PlotDashStyle second) {
			double[] otherDashes = second.Dashes;
			if (Dashes == null) {
				if (otherDashes == null) {
					return true;
				}
				return false;
			}
			if (otherDashes == null) {
				return false;
			}
			if (Dashes.Length != otherDashes.Length) {
				return false;
			}
			// Order matters, and each value must match exactly.
			for (int i = 0; i < Dashes.Length; i++) {
				if (Dashes[i] != otherDashes[i]) {
					return false;
				}
			}
			return true;
		}

	} // class PlotDashStyle
} // namespace

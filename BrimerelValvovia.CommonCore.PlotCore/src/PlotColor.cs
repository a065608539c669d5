// Stands in for the vendor plot library's colour, font, symbol and text block types, written from
// the callers in 023.
using System.Collections.Generic;

namespace BrimerelValvovia.CommonCore.PlotCore {
	/// <summary>
	/// An ARGB colour used by plots.
	/// </summary>
	public struct PlotColor {
		public PlotColor(byte a, byte r, byte g, byte b) {
			A = a;
			R = r;
			G = g;
			B = b;
		}

		public byte A { get; }

		public byte R { get; }

		public byte G { get; }

		public byte B { get; }

		public static PlotColor Red => new PlotColor(255, 255, 0, 0);

		public static PlotColor Blue => new PlotColor(255, 0, 0, 255);

		public static PlotColor Black => new PlotColor(255, 0, 0, 0);
	}

	/// <summary>
	/// Font name and size; nothing here draws text, so they are not kept.
	/// </summary>
	public class PlotFont {
		public PlotFont(string name, double size) {
		}
	}

	/// <summary>
	/// A symbol drawn at marker ends.
	/// </summary>
	public class Symbol {
		public enum SymbolType {
		}

		public Symbol(SymbolType type) {
		}
	}

	/// <summary>
	/// A block of text lines, such as a plot header. Only the texts are kept: the position, font,
	/// colour and placement are not drawn.
	/// </summary>
	public class TextBlock {
		/// <summary>One text item of the block.</summary>
		public class Item {
			public string Text;
		}

		public TextBlock(float x, float y) {
		}

		public TextBlock(float x, float y, PlotFont font) {
		}

		public List<Item> Items { get; } = new List<Item>();

		/// <summary>
		/// Adds text at x, y (in lines when lineUnits is set) in a colour.
		/// </summary>
		public void Add(string text, double x, double y, PlotColor color, bool lineUnits) {
			Items.Add(new Item { Text = text });
		}
	}
}

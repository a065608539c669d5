/*
 * Wraps a string so it can be written to and read from binary streams, converts between minutes,
 * milliseconds and clock-style text in the current culture's separators, and reports progress on a
 * timer. SecondsToStr renders a duration as [h:]mm:ss[.fff], and StrToTime parses that shape back
 * into parts. A TimerProgressDoubleValue holds a shared counter that workers bump while a
 * System.Threading.Timer reports Pos/Max to an IProgress every 100 ms.
 */
using System;
namespace RenriNor.Helper
{
	using System.IO;
	using System.Threading;
	using RenriNor.Interfaces;
	public class StreamableString
	{
		private string _data;
		public StreamableString() : this("")
		{
		}

		public StreamableString(string s)
		{
			_data = s;
		}

		public static implicit operator StreamableString(string s)
		{
			return new StreamableString(s);
		}

		public static implicit operator string(StreamableString s)
		{
			return s._data;
		}

		public void SaveToStream(BinaryWriter writer)
		{
			Helpers.StringToStream8(_data, writer);
		}

		public void LoadFromStream(BinaryReader reader)
		{
			_data = Helpers.StringFromStream8(reader, 7400);
		}

		public void SaveToStream(BinaryWriter writer, StreamableVersion requiredVersion)
		{
			// Versioned saving always throws, so callers must use the one-argument SaveToStream.
			throw new NotImplementedException("Version streaming is not supported by this class.");
		}
	}

	public static class TimeHelper
	{
		private static string TimeSeparator
		{
			get
			{
				return System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator;
			}
		}

		private static string DecimalSeparator
		{
			get
			{
				return System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
			}
		}

		//---- conversions
		public static int MinToMilisec(double minits)
		{
			// Rounds to the nearest millisecond, e.g. 1.5 minutes gives 90000.
			return (int)Math.Round(minits * 60 * 1000);
		}

		public static double MilisecToMin(double miliseconds)
		{
			return miliseconds / 60000;
		}

		public static string MilisecondsToStr(int miliseconds, int digits)
		{
			return SecondsToStr(miliseconds / 1000.0, digits);
		}

		public static string MilisecondsToStr(int miliseconds, bool asTimeDecimal, int digits = -1)
		{
			if (asTimeDecimal)
			{
				var dTime = miliseconds / 1000.0;
				int ndigits;
				if (digits >= 0)
					ndigits = digits;
				else
					//the format should show three digits with one mili sec value (23 ms etc.)
				{
					// With no digit count given, the fraction of a second picks 1, 2 or 3 output
					// digits; 0.0001 is added before the checks to absorb floating-point error.
					var dsecFrac = dTime - Truncate(dTime) + 0.0001;

					if (Math.Abs(10 * dsecFrac - Truncate(10 * dsecFrac)) < 1e-5)
						ndigits = 1;
					else if (Math.Abs(100 * dsecFrac - Truncate(100 * dsecFrac)) < 1e-5)
						ndigits = 2;
					else
						ndigits = 3;
				}

				// Plain seconds with a culture decimal separator and no hour or minute fields.
				return dTime.ToString("F" + ndigits);
			}
			return MilisecondsToStr(miliseconds, digits);
		}

		public static string SecondsToStr(double seconds, bool asTimeDecimal, int digits = -1)
		{
			var intSec = (int)Math.Round(1000.0*seconds);
			return MilisecondsToStr(intSec,asTimeDecimal,digits);
		}

		private static double Truncate(double x)
		{
			return Math.Truncate(x);
		}

		public static string SecondsToStr(double seconds, int digits)
		{
			const int c = 60;
			int h = 3600;
			String res = "";
			// t is measured before rounding to ndigits, so hasFraction reflects the raw
			// millisecond remainder.
			int t = (int)Math.Round(1000.0 * (Math.Abs(seconds)));
			int ndigits = 0;
			if (digits >= 0)
			{
				ndigits = digits;
			}
			else
			{
				var dsecFrac = seconds - Truncate(seconds) + 0.0001;

				if (Math.Abs(dsecFrac - Truncate(dsecFrac)) < 1e-5)
				{
					ndigits = 0;
				}
				else if (Math.Abs(10 * dsecFrac - Truncate(10 * dsecFrac)) < 1e-5)
				{
					ndigits = 1;
				}
				else if (Math.Abs(100 * dsecFrac - Truncate(100 * dsecFrac)) < 1e-5)
				{
					ndigits = 2;
				}
				else if (Math.Abs(1000 * dsecFrac - Truncate(1000 * dsecFrac)) < 1e-5)
				{
					ndigits = 3;
				}
				else
				{
					ndigits = 4;
				}
			}

			// Math.Round is capped at 3 places; a four-digit fraction is taken from the unrounded
			// value further down.
			var absRounded = Math.Round(Math.Abs(seconds), Math.Min(ndigits, 3), MidpointRounding.AwayFromZero);
			bool hasFraction = t % 1000 > 0;
			t = (int)Math.Round(1000.0 * absRounded);
			if (seconds < 0)
			{
				res = "-";
			}
			// Hours appear only when nonzero, while minutes and seconds are always padded to two
			// digits. Example with digits 1: 3725.5 gives t 3725500, then "1:", t 125500, then
			// "02:", t 5500, then "05", then ".5", so the result is "1:02:05.5".
			if (t / 3600000 > 0)
			{
				h = t / 3600000;
				res += h.ToString() + TimeSeparator;
				t -= h * 3600000;
			}
			h = t / (c * 1000);
			if (h < 10)
			{
				res += ("0");
			}

			res += h.ToString() + TimeSeparator;
			t -= h * c * 1000;
			h = t / 1000;
			if (h < 10)
			{
				res += ("0");
			}
			res += (h.ToString());
			if (hasFraction)
			{
				var f = ndigits > 3 ? Math.Abs(seconds) - (int)Math.Abs(seconds) : absRounded - (int)absRounded;
				var s2 = f.ToString("F" + ndigits);
				// Substring(1) drops the leading "0" of "0.5" and keeps the separator and the
				// digits.
				res += (s2.Substring(1));
			}
			return res;

		}

		//---- conversions
		public static int StrToMiliseconds(string s)
		{
			int Hr, Min, Sec, MS = 0;
			if (StrToTime(s, out Hr, out Min, out Sec, out MS))
			{
				// Returns -1 when parsing fails, e.g. "1:02:05.5" gives 3725500.
				return MS + 1000 * Sec + 60 * 1000 * Min + 3600 * 1000 * Hr;
			}
			return -1;
		}

		public static bool StrToTime(string s, out int Hr, out int Min, out int Sec, out int MS)
		{
			int i;
			Hr = Min = Sec = MS = 0;
			try
			{
				string ssec;
				// The text after the last time separator is seconds, and the text before it is
				// split again into hours and minutes, so "2:05" means 2 minutes and 5 seconds and
				// "5" means 5 seconds.
				i = s.LastIndexOf(TimeSeparator);
				if (i >= 0)
				{
					string sMinAndSec = s.Substring(0, i);
					ssec = s.Substring(i + 1, s.Length - i - 1);
					i = sMinAndSec.LastIndexOf(TimeSeparator);
					string sMin;
					if (i < 0)
					{
						sMin = sMinAndSec;
						sMinAndSec = "";
					}
					else
					{
						sMin = sMinAndSec.Substring(i + 1, sMinAndSec.Length - i - 1);
						sMinAndSec = sMinAndSec.Substring(0, i);
					}
					Hr = (sMinAndSec == "") ? 0 : int.Parse(sMinAndSec);
					Min = (sMin == "") ? 0 : int.Parse(sMin);
				}
				else
				{
					ssec = s;
				}
				var sSecs = ssec;
				// Either the culture's decimal character or a comma marks the fraction.
				i = sSecs.LastIndexOfAny(new[] { DecimalSeparator[0], ',' });
				if (i < 0)
				{
					Sec = int.Parse(ssec);
					MS = 0;

				}
				else
				{
					// Rebuilt with the culture separator so double.Parse reads it, e.g. ".5"
					// becomes 500 ms.
					var msecstr = "0" + DecimalSeparator + ssec.Substring(i + 1, ssec.Length - i - 1);
					ssec = ssec.Substring(0, i);

					Sec = int.Parse(ssec);
					MS = (int)Math.Round(1000.0 * double.Parse(msecstr));

				}


				return true;

			}

			catch (Exception)
			{
				return false;
			}
		}
	}

	public class TimerProgressDoubleValue
	{
		public int Pos;
		public int Max;
		public IProgress<double> Progress;
		public TimerProgressDoubleValue(int max, IProgress<double> progress)
		{
			Pos = 0;
			Max = max;
			Progress = progress;
		}

		public double Value
		{
			get
			{
				// Division is in double, so a Max of zero gives infinity or NaN rather than an
				// exception.
				return (double)Pos / Max;
			}
		}

		public void Increment()
		{
			// Interlocked lets several threads increment while the timer reads Pos.
			Interlocked.Increment(ref Pos);
		}

		public void Report()
		{
			if (this.Progress==null) return;
			Progress.Report(Value);
		}

		public static void ReportProgress(Object stateInfo)
		{
			TimerProgressDoubleValue value = stateInfo as TimerProgressDoubleValue;
			// State of any other type is ignored.
			if (!(stateInfo is TimerProgressDoubleValue)) return;
			value.Report();
		}

		/// <summary>
		/// With no progress sink, both the timer and args are null. Otherwise the timer fires
		/// immediately and then every 100 ms, and the caller must dispose it.
		/// </summary>
		static public Timer GetTimer(int max, IProgress<double> progress, out TimerProgressDoubleValue args)
		{
			if (progress == null)
			{
				args = null;
				return null;
			}
			args = new TimerProgressDoubleValue(max,progress);
			return new Timer(ReportProgress, args, 0, 100);
		}
	}
}

/*
 * Holds five filter settings in a mutable struct and saves or loads them as a fixed binary record
 * through BinaryWriter and BinaryReader.
 */
using System;
using System.IO;
using RenriNor.Interfaces;
using RenriNor.MassFrontier.MSSpectra.Generic;

namespace RenriNor.MassFrontier.MSSpectra.Algorithms
{
	public struct PeakResonanceFilterParameters : IStreamable
	{
		public double Delta;
		public double DensityRationTreshold;
		public int MinNumberOfPeaksInRange;
		public double MinEvaluatedRelativeIntesity;
		public double RelativeIntensityTreshhold;

		public PeakResonanceFilterParameters(double delta, double densityRationTreshold, int minNumberOfPeaksInRange, double minEvaluatedRelativeIntesity, double relativeIntensityTreshhold)
		{
			Delta = delta;
			DensityRationTreshold = densityRationTreshold;
			MinNumberOfPeaksInRange = minNumberOfPeaksInRange;
			MinEvaluatedRelativeIntesity = minEvaluatedRelativeIntesity;
			RelativeIntensityTreshhold = relativeIntensityTreshhold;
		}

		public static PeakResonanceFilterParameters Default
		{
			get
			{
				// Arguments follow constructor order: Delta .08, DensityRationTreshold .08,
				// MinNumberOfPeaksInRange 15, MinEvaluatedRelativeIntesity 7.5,
				// RelativeIntensityTreshhold 1.5.
				return new PeakResonanceFilterParameters(.08, .08, 15, 7.5, 1.5);
			}
		}

		public void SaveToStream(BinaryWriter writer)
		{
			// Writes four doubles and one Int32 in field order, 36 bytes in all, with no header or
			// version marker.
			writer.Write(Delta);
			writer.Write(DensityRationTreshold);
			writer.Write(MinNumberOfPeaksInRange);
			writer.Write(MinEvaluatedRelativeIntesity);
			writer.Write(RelativeIntensityTreshhold);
		}

		public void SaveToStream(BinaryWriter writer, StreamableVersion requiredVersion)
		{
			throw new NotSupportedException("Method not implemented");
		}

		public void LoadFromStream(BinaryReader reader)
		{
			// Reads must keep the exact write order, or fields receive each other's bytes.
			Delta = reader.ReadDouble();
			DensityRationTreshold = reader.ReadDouble();
			MinNumberOfPeaksInRange = reader.ReadInt32();
			MinEvaluatedRelativeIntesity = reader.ReadDouble();
			RelativeIntensityTreshhold = reader.ReadDouble();
		}
	}
}

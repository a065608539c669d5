using System;
using System.Collections.Generic;
using System.Linq;
using BrimerelValvovia.UIComponents.Interface;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.Data.FilterEnums;
using BrimerelValvovia.ElementalComposition.Interfaces;
using BrimerelValvovia.ElementalComposition;
using LabelPeak = BrimerelValvovia.ElementalComposition.LabelPeak;

namespace BrimerelValvovia.UIComponents.Model
{
        /// <summary>
        /// Contains the method to create isd from scan object
        /// based on various processes such as segmented scan, 
        /// label peaks and profile
        /// </summary>
        public class SpectrumDataSegments : ISpectrumDataSegments
        {
            /// <summary>
            /// Cursor into the label-peak array that GetCharge searches from and moves forward on
            /// an exact match. It is reset at the start of each call, so it carries over between
            /// segments only.
            /// </summary>
            private int SearchIndex;
            /// <summary>
            /// Method to convert scan object to list<isd>
            /// </summary>
            /// <params name="scanObject">Scan</params>
            /// <params name="analyzerType">MassAnalyzerType analyzer type</params>
            /// <params name="noiseAndSatellitePeaks">Dictionary<double, int> noise and satellite peaks</params>
            /// <returns>List<ISpectrumData></returns>
            public List<ISpectrumData> GetSpectrumDataSegments(Scan scanObject, MassAnalyzerType analyzerType, Dictionary<double, int> noiseAndSatellitePeaks)
            {
                int i;
                int j;
                List<ISpectrumData> dataSegments = new List<ISpectrumData>();
                SearchIndex = 0;

                //to speed up the search we start searching from the last point found
                List<LabelPeak> labelPeaks = new List<LabelPeak>();

                if (scanObject != null)
                {
                    // Each segment becomes its own ISpectrumData entry, so a scan with three
                    // segments yields three entries.
                    for (j = 0; j < scanObject.SegmentedScanAccess.SegmentCount; j++)
                    {
                        int segmentStart = scanObject.SegmentedScan.IndexOfSegmentStart(j);
                        int segmentLength = scanObject.SegmentedScanAccess.SegmentLengths[j];
                        double dataMaximum = scanObject.SegmentedScanAccess.MassRanges[j].High;
                        double dataMinimum = scanObject.SegmentedScanAccess.MassRanges[j].Low;
                        // Centroid scans copy their points directly. Profile scans go through
                        // label-peak matching to pick up charge, resolution, noise and flags.
                        if (scanObject.ScanStatistics.IsCentroidScan)
                        {
                            List<PeakData> peaks = new List<PeakData>();
                            for (i = segmentStart; i < (segmentStart + segmentLength); i++)
                            {
                                // Noise and satellite points are filtered by matching their
                                // intensity value exactly against the dictionary keys. Any point
                                // whose intensity equals a key is dropped, whatever its mass.
                                if (!noiseAndSatellitePeaks.ContainsKey(scanObject.SegmentedScanAccess.Intensities[i]))
                                {
                                    // Centroid points have no label data, so the label mass is
                                    // simply the point's own position.
                                    peaks.Add(new PeakData { Intensity = scanObject.SegmentedScanAccess.Intensities[i], Position = scanObject.SegmentedScanAccess.Positions[i], LabelPeak = scanObject.SegmentedScanAccess.Positions[i] });
                                }
                            }
                            SpectrumData spectrumData = new SpectrumData();
                            spectrumData.Peaks = peaks.ToArray();
                            spectrumData.HighMass = dataMaximum;
                            spectrumData.LowMass = dataMinimum;
                            spectrumData.AnalyzerType = analyzerType;
                            spectrumData.IsCentroid = scanObject.ScanStatistics.IsCentroidScan;
                            dataSegments.Add(spectrumData);
                        }
                        else
                        {
                            // The label peaks are appended again for every profile segment because
                            // the list is never cleared. After n segments it holds n copies of the
                            // preferred peaks.
                            CreateLabelPeaksFromScan(labelPeaks, scanObject);
                            CreateSegmentedSpectrumData(dataSegments, dataMaximum, dataMinimum, scanObject, labelPeaks, segmentStart, segmentLength, analyzerType, noiseAndSatellitePeaks);
                        }
                        //Assigning values to spectrumdata object from scanObject
                        foreach (ISpectrumData spectrData in dataSegments)
                        {
                            spectrData.ScanNumber = scanObject.ScanStatistics.ScanNumber;
                            spectrData.RetentionTime = scanObject.ScanStatistics.StartTime;
                            spectrData.Filter = scanObject.ScanType;
                        }
                    }
                }
                return dataSegments;
            }
            /// <summary>
            /// Method to CreateLabelPeaksFromScan from scan object
            /// </summary>
            /// <params name="labelPeaks">List<LabelPeak></params>
            /// <params name="scanObject">Scan object</params>
            private void CreateLabelPeaksFromScan(List<LabelPeak> labelPeaks, Scan scanObject)
            {
                if (scanObject != null)
                {
                    for (int index = 0; index < scanObject.PreferredMasses.Length; index++)
                    {
                        LabelPeak labelPeak = new LabelPeak();
                        labelPeak.Mass = scanObject.PreferredMasses[index];
                        labelPeak.Intensity = scanObject.PreferredIntensities[index];
                        labelPeak.Flags = new List<global::BrimerelValvovia.ElementalComposition.Enumerations.LabelOptions>();
                        labelPeak.Flags.Add((global::BrimerelValvovia.ElementalComposition.Enumerations.LabelOptions)scanObject.PreferredFlags[index]);
                        labelPeak.Noise = scanObject.PreferredNoises[index];
                        labelPeak.Resolution = scanObject.PreferredResolutions[index];
                        labelPeaks.Add(labelPeak);
                    }
                }
            }

            /// <summary>
            /// Method to create spectrum data segments based on the data point
            /// shown in the profile
            /// </summary>
            /// <params name="dataSegments">List<ISpectrumData></params>
            /// <params name="HighMass">High mass</params>
            /// <params name="LowMass">Low mass</params>
            /// <params name="scanObject">Scan object</params>
            /// <params name="labelPeaks">List<LabelPeak></params>
            /// <params name="segmentStart">starting point of index</params>
            /// <params name="segmentLength">length of a segment</params>
            private void CreateSegmentedSpectrumData(List<ISpectrumData> dataSegments, double HighMass, double LowMass, Scan scanObject, List<LabelPeak> labelPeaks, int segmentStart, int segmentLength, MassAnalyzerType analyzerType, Dictionary<double, int> noiseAndSatellitePeaks)
            {
                int pointsCount = segmentLength;
                double[] pointMassValues = new double[pointsCount];
                double[] pointIntensityValues = new double[pointsCount];
                double highMass, lowMass;

                double previousScanIntensityValue = 0;
                double nextScanIntensityValue = 0;
                double scanIntensityValue = 0;
                double previousScanMassValue = 0;
                double nextScanMassValue = 0;

                // The segment's slice is copied out so that pointIndex runs from 0 to
                // segmentLength-1 within this segment.
                pointMassValues = scanObject.SegmentedScan.Positions.ToList().GetRange(segmentStart, segmentLength).ToArray();
                pointIntensityValues = scanObject.SegmentedScan.Intensities.ToList().GetRange(segmentStart, segmentLength).ToArray();
                highMass = HighMass;
                lowMass = LowMass;

                // Points dropped as noise or satellite leave null entries in Peaks, because the
                // array is sized to the full segment and is not compacted.
                SpectrumData spectrumData = new SpectrumData { Peaks = new PeakData[pointMassValues.Length] };
                for (int pointIndex = 0; pointIndex < pointsCount; pointIndex++)
                {
                    //To remove noise and satellite values from pont intensity values
                    if (!noiseAndSatellitePeaks.ContainsKey(pointIntensityValues[pointIndex]))
                    {
                        // The neighbour values are only refreshed when the point is not filtered
                        // out. Values left over from an earlier point can therefore carry into the
                        // next comparison.
                        if (pointIndex > 0 && pointIndex + 1 < pointsCount)
                        {
                            previousScanIntensityValue = pointIntensityValues[pointIndex - 1];
                            scanIntensityValue = pointIntensityValues[pointIndex];
                            nextScanIntensityValue = pointIntensityValues[pointIndex + 1];
                            previousScanMassValue = pointMassValues[pointIndex - 1];
                            nextScanMassValue = pointMassValues[pointIndex + 1];
                        }
                        else if (pointIndex > 0 && pointIndex + 1 == pointsCount)
                        {
                            previousScanMassValue = pointMassValues[pointIndex - 1];
                            nextScanMassValue = pointMassValues[pointIndex];
                        }
                        else if (pointIndex + 1 < pointsCount)
                        {
                            previousScanMassValue = pointMassValues[pointIndex];
                            nextScanMassValue = pointMassValues[pointIndex + 1];
                        }
                        if (analyzerType == MassAnalyzerType.MassAnalyzerFTMS)
                        {
                            bool validPeakValue = true;
                            LabelPeak labelPeak = null;

                            // A label peak is looked up only for a point that is higher than both of its
                            // neighbours.
                            if (scanIntensityValue > previousScanIntensityValue && scanIntensityValue > nextScanIntensityValue)
                            {
                                // 0.000015 is the absolute mass tolerance for an exact match. It
                                // is passed unchanged to the search.
                                labelPeak = GetCharge(pointMassValues[pointIndex], labelPeaks.ToArray(), 0.000015, out validPeakValue, previousScanMassValue, nextScanMassValue);
                            }

                            // validPeakValue is true only when GetCharge found a match within the
                            // tolerance. Otherwise it is false and the nearest peak inside the
                            // neighbour bracket is used.
                            if (labelPeak != null && validPeakValue)
                            {
                                if (pointIndex + 1 < pointsCount)
                                {
                                    //It calculates peak width (interval) between center of previous peak and center of next peak
                                    double width = labelPeak.Resolution == 0 ? 0 : (1000 * labelPeak.Mass / labelPeak.Resolution);
                                    spectrumData.Peaks[pointIndex] = CreateDataPeak(pointMassValues[pointIndex], pointIntensityValues[pointIndex], width, labelPeak);
                                }
                                else
                                {
                                    //In case of scan end at that time we will get next pointmass zero based on above condition
                                    //So we will consider previous mass value peak width calculation
                                    double width = labelPeak.Resolution == 0 ? 0 : (1000 * labelPeak.Mass / labelPeak.Resolution);
                                    spectrumData.Peaks[pointIndex] = CreateDataPeak(pointMassValues[pointIndex], pointIntensityValues[pointIndex], width, labelPeak);
                                }
                            }
                            else if (!validPeakValue && labelPeak != null)
                            {
                                double width = labelPeak.Resolution == 0 ? 0 : (1000 * labelPeak.Mass / labelPeak.Resolution);
                                //As data obtained from the raw file is accurate we are taking this data instead of calculating it
                                spectrumData.Peaks[pointIndex] = CreateDataPeak(pointMassValues[pointIndex], pointIntensityValues[pointIndex], width, labelPeak);
                            }
                            else
                            {
                                spectrumData.Peaks[pointIndex] = new PeakData { Intensity = pointIntensityValues[pointIndex], Position = pointMassValues[pointIndex] };
                            }
                        }
                        else
                        {
                            //GetCharge returns label peak closest to the point mass value and tolerance is not considered
                            //As we dont have resolution for other than orbitrap, width of peak is 0
                            //Wrapped point mass vallues
                            bool validPeakValue = false;
                            // For analyzers other than FTMS every unfiltered point is matched, not
                            // only maxima. A null result still yields a peak whose label fields
                            // fall back to the point itself.
                            LabelPeak labelData = GetCharge(pointMassValues[pointIndex], labelPeaks.ToArray(), 0.000015, out validPeakValue, previousScanMassValue, nextScanMassValue);
                            double width = 0;
                            if (labelData != null && labelData.Resolution != 0)
                            {
                                width = 1000 * labelData.Mass / labelData.Resolution;
                            }
                            spectrumData.Peaks[pointIndex] = CreateDataPeak(pointMassValues[pointIndex], pointIntensityValues[pointIndex], width, labelData);
                        }
                    }
                }
                // The high and low mass come from the segment's mass range, not from the first and
                // last points.
                spectrumData.HighMass = highMass;
                spectrumData.LowMass = lowMass;
                spectrumData.AnalyzerType = analyzerType;
                spectrumData.IsCentroid = scanObject.ScanStatistics.IsCentroidScan;
                dataSegments.Add(spectrumData);
            }
            /// <summary>
            /// Calculates the charge for a given mass point.
            /// </summary>
            /// <params name="massValue">The mass value.</params>
            /// <params name="scan">The segmented scan from the scan object.</params>
            /// <params name="massTolerance">Determines if a point is close enough
            /// to a peak to have its charge determined.</params>
            /// <returns>The charge for a single peak.</returns>
            private LabelPeak GetCharge(double massValue, LabelPeak[] scan, double massTolerance, out bool passThreshold, double prevMassValue, double nextMassValue)
            {
                passThreshold = true;
                if (scan == null)
                {
                    return null;
                }

                for (int index = SearchIndex; index < scan.Length; index++)
                {
                    // The first peak within tolerance wins, not the closest one. The cursor moves
                    // to it so the next search starts there.
                    if (Math.Abs(scan[index].Mass - massValue) <= massTolerance)
                    {
                        SearchIndex = index;
                        return scan[index];
                    }
                }

                List<double> massToleranceValues = new List<double>();
                // Starting at 100 means a label peak 100 or more mass units away is never chosen
                // as the nearest.
                double minValue = 100;
                LabelPeak labelPeak = null;

                for (int index = SearchIndex; index < scan.Length; index++)
                {
                    double calculatedValue = Math.Abs(scan[index].Mass - massValue);
                    //Create list to save computed mass tolerance value
                    massToleranceValues.Add(calculatedValue);

                    if (minValue > calculatedValue)
                    {
                        minValue = calculatedValue;
                        labelPeak = scan[index];
                    }
                }

                if (labelPeak != null)
                {
                    passThreshold = false;
                    // The nearest peak is accepted only if it lies between the neighbouring point
                    // masses. This stops one label from being attached to far-away points.
                    if ((labelPeak.Mass >= prevMassValue) && (labelPeak.Mass <= nextMassValue))
                    {
                        return labelPeak;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Create spectrum data based on point data and labelpeak
            /// </summary>
            /// <params name="position">double position</params>
            /// <params name="chroIntensities">double chroIntensities</params>
            /// <params name="width">double width</params>
            /// <params name="labelPeak">LabelPeak labelPeak</params>
            /// <returns>PeakData</returns>
            private PeakData CreateDataPeak(double position, double chroIntensities, double width, LabelPeak labelPeak)
            {
                if (labelPeak != null)
                {
                    return new PeakData
                    {
                        Intensity = chroIntensities,
                        Position = position,
                        Charge = labelPeak.Charge,
                        Resolution = labelPeak.Resolution,
                        Noise = labelPeak.Noise,
                        Baseline = labelPeak.Baseline,
                        Width = width,
                        LabelPeak = labelPeak.Mass,
                        LabelPeakIntensity = labelPeak.Intensity,
                        Merged = (labelPeak.Flags != null && labelPeak.Flags.Contains(global::BrimerelValvovia.ElementalComposition.Enumerations.LabelOptions.Merged)),
                        Exception = (labelPeak.Flags != null && labelPeak.Flags.Contains(global::BrimerelValvovia.ElementalComposition.Enumerations.LabelOptions.Exception)),
                        Saturated = (labelPeak.Flags != null && labelPeak.Flags.Contains(global::BrimerelValvovia.ElementalComposition.Enumerations.LabelOptions.Saturated)),
                        Fragmented = (labelPeak.Flags != null && labelPeak.Flags.Contains(global::BrimerelValvovia.ElementalComposition.Enumerations.LabelOptions.Fragmented)),
                        Modified = (labelPeak.Flags != null && labelPeak.Flags.Contains(global::BrimerelValvovia.ElementalComposition.Enumerations.LabelOptions.Modified)),
                        Reference = (labelPeak.Flags != null && labelPeak.Flags.Contains(global::BrimerelValvovia.ElementalComposition.Enumerations.LabelOptions.Reference))
                    };
                }
                else
                {
                    return new PeakData
                    {
                        Intensity = chroIntensities,
                        Position = position,
                        Charge = 0,
                        Resolution = 0,
                        Noise = 0,
                        Baseline = 0,
                        Width = width,
                        LabelPeak = position,
                        LabelPeakIntensity = chroIntensities
                    };
                }
            }
        }
}

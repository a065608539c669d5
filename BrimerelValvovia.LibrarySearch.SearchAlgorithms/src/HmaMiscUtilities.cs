/*
 * Turns one pipe-delimited text record into an HmaDatabaseRecord and reduces a spectrum to its
 * most intense peaks. ParseRecordString reads the record line by line. Lines of the form KEY|value
 * set compound fields, and header fields go to SpectrumHeader when version is below 4 and to the
 * single entry in SpectrumData otherwise. Lines with more than one pipe are passed to
 * ParseDataPoint and collected as peaks. After the loop the parser counts or versions the spectrum
 * and calls SetTopHighestPeaksInSpectrum with 10. The two comparer classes give that routine its
 * intensity-descending and mass-ascending orderings over boxed data points.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

#endregion

namespace BrimerelValvovia.LibrarySearch.SearchAlgorithms
{
    /// <summary>
    /// Has only static methods and no fields, so calls share no state and need no set-up order.
    /// </summary>
    public class HmaMiscUtilities
    {
        /// <summary>
        /// Fills record.PeakMassZ and record.PeakIntensities from the first spectrum's blob arrays.
        /// It picks the most intense points, then orders them by mass. Example: masses 100, 200,
        /// 300 with intensities 5, 50, 20 and peaksToUse 2 keep 200 and 300, giving PeakMassZ [200,
        /// 300] and PeakIntensities [50, 20].
        /// </summary>
        public static void SetTopHighestPeaksInSpectrum(HmaDatabaseRecord record, int peaksToUse)
        {
            // Needs at least one entry in SpectrumData. blobIntensity is indexed by blobMass
            // positions, so it must be at least as long as blobMass or the loop throws.
            var spectrum = record.SpectrumData[0];
            var all = new ArrayList();
            for (var i = 0; i < spectrum.blobMass.Length; i++)
            {
                HmaSpectralDataPoint p = default(HmaSpectralDataPoint);
                p.MassZ = spectrum.blobMass[i];
                p.Intensity = spectrum.blobIntensity[i];
                all.Add(p);
            }

            // ArrayList.Sort is not stable, so points with equal intensity may land in any order.
            // When ties straddle the cutoff, which of them are kept is not fixed.
            IComparer mycomparer = new MySortMipByIntensityDescending();
            all.Sort(mycomparer);

            var highest = new ArrayList();
            // Caps the count at the number of points. With 25 points and peaksToUse 15, toUse is
            // 15; with 4 points it is 4.
            var toUse = all.Count > peaksToUse ? peaksToUse : all.Count;
            // Zero means "use the default of 10". With 25 points toUse becomes 10, and with 4
            // points it becomes 4.
            if (peaksToUse == 0)
            {
                toUse = all.Count >= 10 ? 10 : all.Count;
            }
            for (var i = 0; i < toUse; i++)
            {
                highest.Add(all[i]);
            }

            // Re-sorts only the chosen subset, so the output is ordered by mass, not by intensity.
            // Equal masses keep no guaranteed order.
            IComparer mycomparerMass = new MySortMipByMassAscending();
            highest.Sort(mycomparerMass);

            // Fresh arrays replace any earlier peak lists on the record, so the result reflects
            // only this call. Index i in both arrays describes the same point.
            record.PeakMassZ = new double[toUse];
            record.PeakIntensities = new double[toUse];
            for (var i = 0; i < toUse; i++)
            {
                record.PeakMassZ[i] = ((HmaSpectralDataPoint)highest[i]).MassZ;
                record.PeakIntensities[i] = ((HmaSpectralDataPoint)highest[i]).Intensity;
            }
        }

        /// <summary>
        /// Uses the same selection rule as SetTopHighestPeaksInSpectrum: the top peaksToUse by
        /// intensity, or up to 10 when peaksToUse is 0, then ordered by mass. It stores only the
        /// masses, in blobTopPeak, and drops the intensities. Its input is the given spectrum
        /// rather than a record's first spectrum.
        /// </summary>
        public static void SetTopHighestPeaksInSpectrumData(HmaSpectrumData spectrumData, int peaksToUse)
        {
            var all = new ArrayList();
            for (var i = 0; i < spectrumData.blobMass.Length; i++)
            {
                HmaSpectralDataPoint p = default(HmaSpectralDataPoint);
                p.MassZ = spectrumData.blobMass[i];
                p.Intensity = spectrumData.blobIntensity[i];
                all.Add(p);
            }

            IComparer mycomparer = new MySortMipByIntensityDescending();
            all.Sort(mycomparer);

            var highest = new ArrayList();
            // Same cap as above: min(peaksToUse, point count), replaced by min(10, point count)
            // when peaksToUse is 0.
            var toUse = all.Count > peaksToUse ? peaksToUse : all.Count;
            if (peaksToUse == 0)
            {
                toUse = all.Count >= 10 ? 10 : all.Count;
            }
            for (var i = 0; i < toUse; i++)
            {
                highest.Add(all[i]);
            }

            IComparer mycomparerMass = new MySortMipByMassAscending();
            highest.Sort(mycomparerMass);

            // blobTopPeak is replaced in full. Its length equals toUse, and its values rise in
            // mass.
            spectrumData.blobTopPeak = new double[toUse];
            for (var i = 0; i < toUse; i++)
            {
                spectrumData.blobTopPeak[i] = ((HmaSpectralDataPoint)highest[i]).MassZ;
            }
        }

        /// <summary>
        /// Returns null and puts a message in lastError when any step throws. Otherwise it returns
        /// the filled record. Keys are matched case-insensitively. A key repeated later in the text
        /// overwrites the earlier value. Keys not listed are stored as SpectrumType for version
        /// below 4, and ignored from version 4 on.
        /// </summary>
        public static HmaDatabaseRecord ParseRecordString(string record, int version, out string lastError)
        {
            var recordCompound = new HmaDatabaseRecord();
            // Picks the storage shape once. Below version 4, header values go into SpectrumHeader.
            // From version 4 on they go into SpectrumData[0], which is created here so every later
            // case can index it.
            if (version < 4)
                recordCompound.SpectrumHeader = new HmaSpectrumHeader(string.Empty);
            else
                recordCompound.SpectrumData = new ObservableCollection<HmaSpectrumData>() { new HmaSpectrumData(String.Empty) };

            string[] lines;
            string[] parts = null;

            var currentFile = string.Empty;
            var error = string.Empty;

            var dataPoints = new List<HmaSpectralDataPoint>();
            try
            {
                // Records are split on carriage returns. A line feed becomes a space, so CR LF
                // text yields lines starting with a space, which TrimStart removes below. A record
                // whose lines are separated only by line feeds is read as one long line.
                lines = record.Replace('\n', ' ').Split('\r');
                for (var i = 0; i < lines.Length; i++)
                {
                    // Splits on '|' to separate key and value. The first part, trimmed, is the
                    // key, and lines with an empty key are skipped.
                    parts = lines[i].TrimStart().Split('|');
                    var key = parts[0].Trim();
                    if (key == string.Empty)
                        continue;
                    // More than one pipe marks a peak line. For example, "MASS/Z|100.5
                    // INTENSITY|2000" splits into three parts on '|', so it is re-split on spaces
                    // into "MASS/Z|100.5" and "INTENSITY|2000" for ParseDataPoint.
                    if (parts.Length > 2)
                    {
                        parts = lines[i].Split(' ');
                        // The untrimmed line is split, so leading spaces produce empty tokens,
                        // which ParseDataPoint skips. A malformed token throws here and ends the
                        // whole parse through the catch below.
                        dataPoints.Add(ParseDataPoint(parts, out lastError));
                        continue;
                    }
                    // A key with no pipe gets an empty value. Most numeric setters then treat it
                    // as 0, and POLARITY treats it as "+".
                    var tempxx = string.Empty;
                    if (parts.Length > 1)
                        tempxx = parts[1].Trim();

                    // Remembers the last header key so the catch message can name it. When a peak
                    // line throws, the message still names the header key read before it.
                    currentFile = key;
                    // ToUpper uses the current culture for the case-insensitive match against the
                    // upper-case labels.
                    switch (key.ToUpper())
                    {
                        case "":
                            break;
                        case "COMPOUND":
                            recordCompound.Compound = tempxx;
                            break;
                        case "COMPOUND-ID":
                            // An empty value gives 0. Non-numeric or out-of-range text throws
                            // FormatException or OverflowException, which makes the method return
                            // null.
                            recordCompound.CompoundId = string.IsNullOrEmpty(tempxx) ? 0 : Convert.ToInt32(tempxx);
                            break;
                        case "MZCLOUD-ID":
                            recordCompound.mzCloudId = string.IsNullOrEmpty(tempxx) ? 0 : Convert.ToInt32(tempxx);
                            break;
                        case "KEGG-ID":
                            recordCompound.KEGGId = tempxx;
                            break;
                        case "CHEMSPIDER-ID":
                            recordCompound.ChemSpiderId = tempxx;
                            break;
                        case "HMDB-ID":
                            recordCompound.HMDBId = tempxx;
                            break;
                        case "PUBCHEM-ID":
                            recordCompound.PubChemId = tempxx;
                            break;
                        case "FORMULA":
                            recordCompound.Formula = tempxx;
                            break;
                        case "SCANFILTER":
                            if (version < 4)
                                recordCompound.ScanFilter = tempxx;
                            else
                            {
                                // The element is read, changed and stored back. This keeps the
                                // change even if HmaSpectrumData is a value type, and storing
                                // through the ObservableCollection indexer raises a Replace
                                // notification. The same three steps recur in every version 4
                                // branch below.
                                var spectrum = recordCompound.SpectrumData[0];
                                spectrum.ScanFilter = tempxx;
                                recordCompound.SpectrumData[0] = spectrum;
                            }
                            break;
                        case "PEPTIDE-SEQ":
                            recordCompound.PeptideSequence = tempxx;
                            break;
                        case "CAS-ID":
                            recordCompound.CasId = tempxx;
                            break;
                        case "COMPOUND-CLASS":
                            recordCompound.CompoundClass = tempxx;
                            break;
                        case "TAG":
                            recordCompound.Tag = tempxx;
                            break;
                        case "PRECURSOR-MASS":
                            if (version < 4) recordCompound.PrecursorMassZ = GetDoubleValue(tempxx);
                            else
                            {
                                var spectrum = recordCompound.SpectrumData[0];
                                spectrum.Precusormass = GetDoubleValue(tempxx);
                                recordCompound.SpectrumData[0] = spectrum;
                            }
                            break;
                        case "MW":
                            if (version < 4) recordCompound.SpectrumHeader.MolecularWeight = GetDoubleValue(tempxx);
                            break;
                        case "NEUTRAL-MASS":
                            if (version < 4) recordCompound.NeutralMass = GetDoubleValue(tempxx);
                            else
                            {
                                var spectrum = recordCompound.SpectrumData[0];
                                spectrum.Neutralmass = GetDoubleValue(tempxx);
                                recordCompound.SpectrumData[0] = spectrum;
                            }
                            break;
                        case "COMMENT":
                            if (version < 4) recordCompound.SpectrumHeader.Comment = tempxx;
                            break;
                        case "CLASS":
                            if (version < 4) recordCompound.SpectrumHeader.Class = tempxx;
                            break;
                        // Both storage shapes default an empty polarity to "+".
                        case "POLARITY":
                            if (version < 4)
                            {
                                if (string.IsNullOrEmpty(tempxx))
                                    recordCompound.SpectrumHeader.Polarity = "+";
                                else
                                    recordCompound.SpectrumHeader.Polarity = tempxx;
                            }
                            else
                            {
                                var spectrum = recordCompound.SpectrumData[0];
                                if (string.IsNullOrEmpty(tempxx))
                                    spectrum.Polarity = "+";
                                else
                                    spectrum.Polarity = tempxx;
                                recordCompound.SpectrumData[0] = spectrum;
                            }
                            break;
                        case "SCAN":
                            if (version < 4) recordCompound.SpectrumHeader.ScanNumber = GetIntValue(tempxx);
                            else
                            {
                                var spectrum = recordCompound.SpectrumData[0];
                                spectrum.Scannumber = GetIntValue(tempxx);
                                recordCompound.SpectrumData[0] = spectrum;
                            }
                            break;
                        case "RT":
                            if (version < 4) recordCompound.Rt = GetDoubleValue(tempxx);
                            else
                            {
                                var spectrum = recordCompound.SpectrumData[0];
                                spectrum.RT = GetDoubleValue(tempxx);
                                recordCompound.SpectrumData[0] = spectrum;
                            }
                            break;
                        case "INTENSITY-THRES":
                            if (version < 4) recordCompound.SpectrumHeader.IntensityThreshold = GetDoubleValue(tempxx);
                            break;
                        case "INSTR-TYPE":
                            if (version < 4) recordCompound.SpectrumHeader.InstrumentType = tempxx;
                            break;
                        case "DATA-TYPE":
                            if (version < 4) recordCompound.SpectrumHeader.DataType = tempxx;
                            break;
                        case "PEPTIDE-CHARGE":
                            if (version < 4)
                                recordCompound.SpectrumHeader.PeptideChargeStateOfPrecursor = GetIntValue(tempxx);
                            break;
                        case "PEPTIDE-MASS":
                            if (version < 4) recordCompound.SpectrumHeader.MassOfPeptide = GetDoubleValue(tempxx);
                            break;
                        case "URI":
                            if (version < 4) recordCompound.SpectrumHeader.OriginalFileNameUri = tempxx;
                            break;
                        case "SPECIES":
                            if (version < 4) recordCompound.SpectrumHeader.Species = tempxx;
                            break;
                        case "SOURCE-NAME":
                            if (version < 4) recordCompound.SpectrumHeader.SourceName = tempxx;
                            else
                            {
                                var spectrum = recordCompound.SpectrumData[0];
                                spectrum.RawFileURL = tempxx;
                                recordCompound.SpectrumData[0] = spectrum;
                            }
                            break;
                        case "EXPR-TYPE":
                            if (version < 4) recordCompound.SpectrumHeader.ExperimentType = tempxx;
                            break;
                        case "COLUMN-LENGTH":
                            if (version < 4) recordCompound.SpectrumHeader.Column = tempxx;
                            break;
                        case "MOBILE-PHASE":
                            if (version < 4) recordCompound.SpectrumHeader.MobilePhase = tempxx;
                            break;
                        case "GRADIENT":
                            if (version < 4) recordCompound.SpectrumHeader.Gradient = tempxx;
                            break;
                        case "TEMPERATURE-C":
                            if (version < 4) recordCompound.SpectrumHeader.Temperature = tempxx;
                            break;
                        case "CONTRIBUTOR":
                            if (version < 4) recordCompound.SpectrumHeader.OperatorName = tempxx;

                            else
                            {
                                var spectrum = recordCompound.SpectrumData[0];
                                spectrum.InstrumentOperator = tempxx;
                                recordCompound.SpectrumData[0] = spectrum;
                            }
                            break;
                        case "CURATOR":
                            // CURATOR has no version 3 field, so it is ignored below version 4.
                            if (version < 4) break;
                            {
                                var spectrum = recordCompound.SpectrumData[0];
                                spectrum.Curator = tempxx;
                                recordCompound.SpectrumData[0] = spectrum;
                            }
                            break;
                        // DATETIME and CREATION-DATE both write spectrum Date from version 4 on,
                        // so whichever comes later in the record wins. SOURCE-NAME and RAWFILE-URL
                        // share RawFileURL in the same way.
                        case "DATETIME":
                            if (version < 4) recordCompound.SpectrumHeader.DateAndTime = tempxx;
                            else
                            {
                                var spectrum = recordCompound.SpectrumData[0];
                                spectrum.Date = tempxx;
                                recordCompound.SpectrumData[0] = spectrum;
                            }
                            break;
                        case "PPD-CORRECT":
                            if (version < 4 && !String.IsNullOrEmpty(tempxx))
                            {
                                // Outer commas are trimmed before splitting, so "1.5,2,3," gives
                                // [1.5, 2, 3]. An empty inner item, as in "1,,2", becomes 0
                                // through GetDoubleValue.
                                var temp = tempxx.Trim(',').Split(',');
                                recordCompound.SpectrumHeader.PpdBaseLineCorrection = new double[temp.Length];
                                for (var y = 0; y < temp.Length; y++)
                                {
                                    recordCompound.SpectrumHeader.PpdBaseLineCorrection[y] = GetDoubleValue(temp[y]);
                                }
                            }
                            break;
                        // Reads the untrimmed value. The count is overwritten after the loop by
                        // the number of parsed peak lines in any case.
                        case "NUM-PEAKS":
                            if (version < 4) recordCompound.SpectrumHeader.NumberOfMassZPeaks = GetIntValue(parts[1]);
                            break;
                        case "MAX-INTENSITY":
                            if (version < 4) recordCompound.SpectrumHeader.MaxIntensity = GetDoubleValue(tempxx);
                            break;
                        case "IONIZATION-MODE":
                            if (version < 4) recordCompound.SpectrumHeader.IonizationMode = tempxx;
                            else
                            {
                                var spectrum = recordCompound.SpectrumData[0];
                                spectrum.IonizationMode = tempxx;
                                recordCompound.SpectrumData[0] = spectrum;
                            }
                            break;
                        case "ION-MODE":
                            if (version < 4) recordCompound.SpectrumHeader.IonMode = tempxx;
                            break;
                        case "COLLISION-GAS":
                            if (version < 4) recordCompound.SpectrumHeader.CollisionGas = tempxx;
                            break;
                        case "GAS-PRESSURE":
                            if (version < 4) recordCompound.SpectrumHeader.Pressure = GetDoubleValue(tempxx);
                            break;
                        case "IONIZATION-ENERGY":
                            if (version < 4) recordCompound.SpectrumHeader.IonizationEnergy = GetDoubleValue(tempxx);
                            break;
                        case "SPECTRUM-TYPE":
                            if (version < 4) recordCompound.SpectrumHeader.SpectrumType = tempxx;
                            break;
                        // This case and those below have no version check and always write
                        // SpectrumData[0].
                        case "SPECTRUM-ID":
                            {
                                var spectrum = recordCompound.SpectrumData[0];
                                spectrum.SpectrumID = string.IsNullOrEmpty(tempxx) ? 0 : Convert.ToInt32(tempxx);
                                recordCompound.SpectrumData[0] = spectrum;
                            }
                            break;
                        case "MZCLOUD-URL":
                            {
                                var spectrum = recordCompound.SpectrumData[0];
                                spectrum.mzCloudspectrumURL = tempxx;
                                recordCompound.SpectrumData[0] = spectrum;
                            }
                            break;
                        case "INSTRUMENT-NAME":
                            {
                                var spectrum = recordCompound.SpectrumData[0];
                                spectrum.InstrumentName = tempxx;
                                recordCompound.SpectrumData[0] = spectrum;
                            }
                            break;
                        case "FRAGMENTATION-MODE":
                            {
                                var spectrum = recordCompound.SpectrumData[0];
                                spectrum.FragmentationMode = tempxx;
                                recordCompound.SpectrumData[0] = spectrum;
                            }
                            break;
                        case "COLLISION-ENERGY":
                            {
                                var spectrum = recordCompound.SpectrumData[0];
                                spectrum.CollisionEnergy = tempxx;
                                recordCompound.SpectrumData[0] = spectrum;
                            }
                            break;
                        case "VERSION-NUMBER":
                            {
                                var spectrum = recordCompound.SpectrumData[0];
                                spectrum.Version = string.IsNullOrEmpty(tempxx) ? 0 : Convert.ToInt32(tempxx);
                                recordCompound.SpectrumData[0] = spectrum;
                            }
                            break;
                        case "CREATION-DATE":
                            {
                                var spectrum = recordCompound.SpectrumData[0];
                                spectrum.Date = tempxx;
                                recordCompound.SpectrumData[0] = spectrum;
                            }
                            break;
                        case "RAWFILE-URL":
                            {
                                var spectrum = recordCompound.SpectrumData[0];
                                spectrum.RawFileURL = tempxx;
                                recordCompound.SpectrumData[0] = spectrum;
                            }
                            break;
                        case "MASS-ANALYZER":
                            {
                                var spectrum = recordCompound.SpectrumData[0];
                                spectrum.MassAnalyzer = tempxx;
                                recordCompound.SpectrumData[0] = spectrum;
                            }
                            break;
                        // Below version 4, any unrecognised key overwrites SpectrumType with its
                        // value, even after an explicit SPECTRUM-TYPE line.
                        default:
                            if (version < 4) recordCompound.SpectrumHeader.SpectrumType = tempxx;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception aborts the parse. Field values set before the failure are
                // discarded along with the record.
                lastError = " ParseRecordString: invalid data in " + currentFile + ". " + e.Message;
                return null;
            }

            // Peaks are copied in the order their lines appear. They are not sorted.
            recordCompound.SpectralDataPoints = new HmaSpectralDataPoint[dataPoints.Count];
            for (var i = 0; i < dataPoints.Count; i++)
            {
                recordCompound.SpectralDataPoints[i] = dataPoints[i];
            }

            // The final state depends on version. Below 4, the header peak count is the number of
            // peak lines read. From 4 on, the spectrum's Version is set from the version argument,
            // replacing any VERSION-NUMBER value.
            if (version < 4)
                recordCompound.SpectrumHeader.NumberOfMassZPeaks = dataPoints.Count;
            else
            {
                var spectrum = recordCompound.SpectrumData[0];
                spectrum.Version = version;
                recordCompound.SpectrumData[0] = spectrum;
            }

            // Peak selection reads the blob arrays of SpectrumData[0], not the SpectralDataPoints
            // just built, and keeps up to 10 peaks.
            SetTopHighestPeaksInSpectrum(recordCompound, 10);
            // error is never changed in the loop, so a successful return leaves lastError empty,
            // whatever ParseDataPoint reported for individual lines.
            lastError = error;
            return recordCompound;
        }

        /// <summary>
        /// Each token must be "KEY|value". Values are read with Convert, so bad numbers throw to
        /// the caller. The first unknown key stops parsing and returns the fields filled so far
        /// with a message in lastError. A repeated key overwrites the earlier value.
        /// </summary>
        public static HmaSpectralDataPoint ParseDataPoint(string[] point, out string lastError)
        {
            HmaSpectralDataPoint data = new HmaSpectralDataPoint();
            string error = string.Empty;

            for (var i = 0; i < point.Length; i++)
            {
                // Skips empty tokens left by runs of spaces in the source line.
                if (point[i] == string.Empty)
                    continue;

                var temp = point[i].Split('|');
                var key = temp[0].Trim();
                // A token with no pipe has only one part, so this index throws
                // IndexOutOfRangeException.
                var ff = temp[1].Trim();

                var tempkey = key;
                switch (key.ToUpper())
                {
                    case "FLAGS":
                        // FLAGS must fit a byte (0 to 255), or Convert throws OverflowException.
                        data.Flags = Convert.ToByte(ff);
                        break;
                    case "CHARGE-STATE":
                        data.ChargeState = Convert.ToInt32(ff);
                        break;
                    case "LINESHAPE":
                        data.LineShape = Convert.ToInt32(ff);
                        break;
                    case "MASS/Z":
                        data.MassZ = Convert.ToDouble(ff);
                        break;
                    case "INTENSITY":
                        data.Intensity = Convert.ToDouble(ff);
                        break;
                    case "MASS-RES":
                        data.MassResolution = Convert.ToDouble(ff);
                        break;
                    case "BASELINE":
                        data.Baseline = Convert.ToDouble(ff);
                        break;
                    case "NOISE":
                        data.Noise = Convert.ToDouble(ff);
                        break;
                    case "FIT-COEFF":
                    {
                        // Same comma-list rule as PPD-CORRECT, except that an empty inner item
                        // throws here instead of becoming 0.
                        var temp42 = ff.Trim(',').Split(',');
                        data.FittingCoeff = new double[temp42.Length];
                        for (var j = 0; j < temp42.Length; j++)
                        {
                            data.FittingCoeff[j] = Convert.ToDouble(temp42[j]);
                        }
                        break;
                    }
                    case "CHI-SQ":
                        data.ChiSquaredError = Convert.ToDouble(ff);
                        break;
                    // An unknown key returns at once, so tokens after it on the line are not read.
                    default:
                        error = " ParseRecordString: invalid data in " + tempkey;
                        lastError = error;
                        return data;
                }
            }
            lastError = error;
            return data;
        }

        /// <summary>
        /// Empty or null text gives 0. Other text is parsed with the current culture, so the
        /// decimal separator follows the machine's settings.
        /// </summary>
        static double GetDoubleValue(string stringData)
        {
            if (string.IsNullOrEmpty(stringData)) return 0;

            return Convert.ToDouble(stringData);
        }

        /// <summary>
        /// Empty or null text gives 0. Non-integer text throws FormatException.
        /// </summary>
        static int GetIntValue(string stringData)
        {
            if (string.IsNullOrEmpty(stringData)) return 0;

            return Convert.ToInt32(stringData);
        }
    }

    /// <summary>
    /// Orders boxed data points by MassZ from low to high. It returns 0 for equal masses, and also
    /// for NaN, since both tests fail.
    /// </summary>
    public class MySortMipByMassAscending : IComparer
    {
        int IComparer.Compare(object x, object y)
        {
            var mipx = (HmaSpectralDataPoint)x;
            var mipy = (HmaSpectralDataPoint)y;
            var result = 0;
            if (mipx.MassZ > mipy.MassZ)
                result = 1;
            else
            {
                if (mipx.MassZ < mipy.MassZ)
                    result = -1;
            }
            return result;
        }
    }

    /// <summary>
    /// Orders boxed data points by Intensity from high to low. For example, intensities 5, 50 and
    /// 20 sort as 50, 20, 5. Equal values and NaN compare as 0.
    /// </summary>
    public class MySortMipByIntensityDescending : IComparer
    {
        int IComparer.Compare(object x, object y)
        {
            var mipx = (HmaSpectralDataPoint)x;
            var mipy = (HmaSpectralDataPoint)y;
            var result = 0;
            if (mipx.Intensity > mipy.Intensity)
                result = -1;
            else
            {
                if (mipx.Intensity < mipy.Intensity)
                    result = 1;
            }
            return result;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using BrimerelValvovia.CommonCore.PlotCore;
using BrimerelValvovia.ElementalComposition.Enumerations;
using BrimerelValvovia.ElementalComposition.Interfaces;

namespace BrimerelValvovia.ElementalComposition
{
    /// <summary>
    ///     A <c>WpfPeakLabelBuilder</c> builds peak labels for spectrum traces.
    /// </summary>
    public class WpfPeakLabelBuilder : IPeakLabelBuilder
    {
        #region Private Variables

        private readonly IElementalCompDataManager _elementalCompDataManager;
        /// <summary>
        /// Keyed by trace id, then by peak position; a position added twice for a trace keeps its
        /// first formula list.
        /// </summary>
        private Dictionary<int, Dictionary<double, List<ElementalCompositionDetails>>> traceLabels;
        /// <summary>
        /// Per trace, maps a peak's label position to its state array, read by the index constants
        /// declared below.
        /// </summary>
        private Dictionary<int, Dictionary<double, object[]>> chargeLabels;
        /// <summary>
        /// Per trace, the positions that always get a charge label, whether LabelCharge is on or
        /// not.
        /// </summary>
        private Dictionary<int, List<double>> xtractLabels;

        #endregion

        #region Public Variables

        /// <summary>
        /// Slots in the state array that AddStates builds; the order here must match the array
        /// literal there, with the data index stored as a ninth value.
        /// </summary>
        public const int ChargeIndex = 0;
        public const int ResolutionIndex = 1;
        public const int NoiseIndex = 2;
        public const int BaselineIndex = 3;
        public const int FlagIndex = 4;
        public const int WidthIndex = 5;
        public const int LabelIndex = 6;
        public const int IntensityIndex = 7;

        #endregion

        #region Public Properties

        /// <summary>
        /// Get peak trace labels for the displayed spectra.
        /// </summary>
        public Dictionary<int, Dictionary<double, List<ElementalCompositionDetails>>> PeakTraceLabels => traceLabels;

        /// <summary>
        /// Get or sets whether to display elemental composition of the peak.
        /// </summary>
        public bool DisplayComposition { get; set; }

        /// <summary>
        /// Gets or sets whether to display RDB value of the peak.
        /// </summary>
        public bool RdbEquivalents { get; set; }

        /// <summary>
        /// Gets or sets whether to display mass value of the peak.
        /// </summary>
        public bool Mass { get; set; }

        /// <summary>
        /// Gets or sets whether to display delta mass value of the peak.
        /// </summary>
        public bool DeltaMass { get; set; }

        /// <summary>
        /// Gets or sets whether to display baseline value of the peak.
        /// </summary>
        public bool LabelBaseline { get; set; }

        /// <summary>
        /// Gets or sets whether to display width value of the peak.
        /// </summary>
        public bool LabelWidth { get; set; }

        /// <summary>
        /// Gets or sets whether to display noise value of the peak.
        /// </summary>
        public bool LabelNoise { get; set; }

        /// <summary>
        /// Gets or sets whether to display flag of the peak.
        /// </summary>
        public bool LabelFlags { get; set; }

        /// <summary>
        /// Gets or sets whether to display resolution value of the peak.
        /// </summary>
        public bool LabelResolution { get; set; }

        /// <summary>
        /// Gets or sets whether to display charge value of the peak.
        /// </summary>
        public bool LabelCharge { get; set; }

        /// <summary>
        /// Gets or sets whether to display m/z value or mass value of the peak.
        /// </summary>
        public bool MassToCharge { get; set; }

        /// <summary>
        /// Gets or sets type of delta mass mode to display.
        /// </summary>
        public DataBrowserToleranceMode ToleranceUnits { get; set; }

        /// <summary>
        /// Gets or sets the number of decimal points to display labels.
        /// </summary>
        public int DecimalPlaces { get; set; }

        /// <summary>
        /// Gets or sets unit to display delta mass.
        /// </summary>
        public string DisplayUnit { get; set; }

        /// <summary>
        /// Gets or sets number of formulas to display.
        /// </summary>
        public int NumberOfFormulasToDisplay { get; set; }

        /// <summary>
        ///  Gets or sets mass to display the labels of.
        /// </summary>
        public double RelativeToMassLabel { get; set; }

        public IElementalCompositionParams ElementalCompositionParams { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="WpfPeakLabelBuilder"/> class.
        /// </summary>
        public WpfPeakLabelBuilder()
        {
            // The maps are created up front because the Add methods index into them without a null
            // check.
            traceLabels = new Dictionary<int, Dictionary<double, List<ElementalCompositionDetails>>>();
            chargeLabels = new Dictionary<int, Dictionary<double, object[]>>();
            xtractLabels = new Dictionary<int, List<double>>();
            DecimalPlaces = 2;
            DisplayUnit = "ppm";
            NumberOfFormulasToDisplay = 1;
            MassToCharge = true;
            _elementalCompDataManager = new ElementalCompDataManager();
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Clear all labels in the builder.
        /// </summary>
        public void ClearLabels()
        {
            if (xtractLabels != null)
            {
                xtractLabels.Clear();
            }

            if (traceLabels != null)
            {
                traceLabels.Clear();
            }

            // Replaced after clearing, so a reference taken earlier through PeakTraceLabels keeps
            // pointing at the emptied dictionary.
            traceLabels = new Dictionary<int, Dictionary<double, List<ElementalCompositionDetails>>>();

            if (chargeLabels != null)
            {
                chargeLabels.Clear();
            }

            chargeLabels = new Dictionary<int, Dictionary<double, object[]>>();
        }

        /// <summary>
        /// Adds whatever states of a peak will be used to retrieve its labels.
        /// </summary>
        public void AddStates(
            int traceid,
            int charge,
            double resolution,
            double noise,
            double baseline,
            double flags,
            double width,
            double position,
            double labelPeak,
            double intensity,
            int dataIndex)
        {
            // Only the first state added for a trace and label position is kept; later calls with
            // the same key are ignored.
            if (chargeLabels.ContainsKey(traceid))
            {
                var zposLabels = chargeLabels[traceid];
                if (!zposLabels.ContainsKey(labelPeak))
                {
                    // Values are boxed in declared types, so later reads must unbox the exact
                    // type: charge as int, the rest as double.
                    zposLabels.Add(
                        labelPeak,
                        new object[] { charge, resolution, noise, baseline, flags, width, labelPeak, intensity, dataIndex });
                }
            }
            else
            {
                var zposLabels = new Dictionary<double, object[]>();
                chargeLabels.Add(traceid, zposLabels);
                zposLabels.Add(
                    labelPeak,
                    new object[] { charge, resolution, noise, baseline, flags, width, labelPeak, intensity, dataIndex });
            }
        }

        /// <summary>
        /// Adds elemental composition to the builder.
        /// </summary>
        public void AddFormulaLabels(int traceid, List<ElementalCompositionDetails> ec, double position)
        {
            // Only the first formula list for a position is kept; the list is stored as given, not
            // copied.
            if (traceLabels.ContainsKey(traceid))
            {
                var posLabels = traceLabels[traceid];
                if (!posLabels.ContainsKey(position))
                {
                    posLabels.Add(position, ec);
                }
            }
            else
            {
                var posLabels = new Dictionary<double, List<ElementalCompositionDetails>>();
                traceLabels.Add(traceid, posLabels);
                posLabels.Add(position, ec);
            }
        }

        /// <summary>
        /// Add mass label to be displayed in the extract.
        /// </summary>
        public void AddXtractLabels(int traceid, double labelPeak)
        {
            if (xtractLabels.ContainsKey(traceid))
            {
                // Duplicates are skipped so each position appears once per trace.
                if (!xtractLabels[traceid].Contains(labelPeak))
                {
                    xtractLabels[traceid].Add(labelPeak);
                }
            }
            else
            {
                xtractLabels.Add(traceid, new List<double>() { labelPeak });
            }
        }

        /// <summary>
        /// Retrieves the labels for a peak from the builder.
        /// </summary>
        public ReadOnlyCollection<TextLabelData> AddCustomLabels(int traceId, double position, bool preview)
        {
            // Peak state labels are added first and formula labels after them, which sets the
            // stacking order of the lines.
            var labels = new List<TextLabelData>();
            if (chargeLabels.ContainsKey(traceId))
            {
                var labelArray = chargeLabels[traceId];
                // Positions are matched by exact double equality, so the caller must pass the same
                // value it stored.
                if (labelArray.ContainsKey(position))
                {
                    DisplayPeakLabels(ref labels, labelArray, position, traceId);
                }
                else if (RelativeToMassLabel > 0 && labelArray.ContainsKey(position + RelativeToMassLabel))
                {
                    DisplayPeakLabels(ref labels, labelArray, position + RelativeToMassLabel, traceId, true);
                }
            }

            if (traceLabels.ContainsKey(traceId))
            {
                var posLabels = traceLabels[traceId];
                if (posLabels.ContainsKey(position))
                {
                    var options = posLabels[position];
                    DisplayElementalComposition(options, ref labels);
                }
            }

            return new ReadOnlyCollection<TextLabelData>(labels);
        }

        private void DisplayPeakLabels(ref List<TextLabelData> labels, Dictionary<double, object[]> labelArray, double position, int traceId, bool useRelativeMass = false)
        {
            var sb = new StringBuilder { Length = 0 };
            var sbMass = new StringBuilder { Length = 0 };
            TextLabelData label;
            // Marked positions force the charge line even when LabelCharge is off.
            var extractPosition = (xtractLabels.ContainsKey(traceId) && xtractLabels[traceId].Contains(position));

            // Builds a format like "{0:F2}" from DecimalPlaces, so DecimalPlaces must be zero or
            // more.
            sb.Append(@"{0:F");
            sb.AppendFormat("{0:d}", DecimalPlaces);
            sb.Append("}");
            if (MassToCharge)
            {
                sbMass.Remove(0, sbMass.Length);
                if (useRelativeMass)
                {
                    // Removes the offset again so the shown mass is the unshifted one.
                    var trueMass = position - RelativeToMassLabel;
                    sbMass.AppendFormat(sb.ToString(), trueMass);
                }
                else
                {
                    // A stored label mass of exactly zero falls back to the lookup position; this
                    // requires the label slot to hold a boxed double.
                    sbMass.AppendFormat(sb.ToString(), (double)labelArray[position][LabelIndex] == 0d ? position : labelArray[position][LabelIndex]);
                }


                // The trailing asterisk is what ContainsSubscript reports on through the Mass
                // flag.
                label = new TextLabelData(sbMass.ToString() + "*");
                labels.Add(label);
            }

            if (LabelResolution)
            {
                label = new TextLabelData(string.Format($"R={labelArray[position][ResolutionIndex]}"));
                labels.Add(label);
            }

            if (LabelCharge || extractPosition)
            {
                label = new TextLabelData(string.Format($"z={labelArray[position][ChargeIndex]}"));
                labels.Add(label);
            }

            if (LabelBaseline)
            {
                label = new TextLabelData(string.Format("B={0}", Math.Round((double)labelArray[position][BaselineIndex], 2)));
                labels.Add(label);
            }

            if (LabelNoise)
            {
                label = new TextLabelData(string.Format("N={0}", Math.Round((double)labelArray[position][NoiseIndex], 2)));
                labels.Add(label);
            }

            if (LabelWidth)
            {
                var width = ((double)labelArray[position][WidthIndex]);
                // Widths of 0.99 and above get one decimal, smaller ones three: 1.234 shows as 1.2
                // and 0.12345 as 0.123.
                width = width >= 0.99 ? Math.Round(width, 1) : Math.Round(width, 3);

                label = new TextLabelData(string.Format("W={0}mmu", width));
                labels.Add(label);
            }
        }

        /// <summary>
        /// Writes up to NumberOfFormulasToDisplay candidates in list order, each as mass, RDBE and
        /// delta lines as enabled.
        /// </summary>
        private void DisplayElementalComposition(List<ElementalCompositionDetails> displayOptions, ref List<TextLabelData> labels)
        {
            var sb = new StringBuilder { Length = 0 };
            // Theoretical masses always use five decimals, "{0:F5}", whatever DecimalPlaces is set
            // to.
            sb.Append(@"{0:F");
            sb.AppendFormat("{0:d}", 5);
            sb.Append("}");
            TextLabelData label;
            for (var i = 0; i < NumberOfFormulasToDisplay; i++)
            {
                // Stops early when there are fewer candidates than requested; an empty list adds
                // nothing.
                if (displayOptions.Count <= i)
                {
                    break;
                }

                if (Mass)
                {
                    var sbMass = new StringBuilder { Length = 0 };
                    sbMass.Remove(0, sbMass.Length);
                    sbMass.AppendFormat(sb.ToString(), displayOptions[i].TMass);
                    label = new TextLabelData(string.Format("{0}*", sbMass));
                    labels.Add(label);
                }

                if (RdbEquivalents)
                {
                    label = new TextLabelData(string.Format("{0} RDBE", displayOptions[i].RDB));
                    labels.Add(label);
                }

                if (DeltaMass)
                {
                    // Delta mass always uses two decimals, with DisplayUnit as the suffix;
                    // ToleranceUnits is not read here.
                    label = new TextLabelData(string.Format($"{displayOptions[i].DeltaMass:F2} {DisplayUnit}"));
                    labels.Add(label);
                }
            }
        }

        /// <summary>
        /// Returns whether the peak has a label.
        /// </summary>
        public bool ContainsSubscript()
        {
            return Mass;
        }

        /// <inheritdoc />
        public PlotSize GetLabelSizeInChars(PlotSize size)
        {
            // Starts at one line and adds one per enabled line, so for example m/z plus charge
            // plus one formula mass gives 4.
            var height = 1;
            // The width is DecimalPlaces plus six characters, so 2 decimals gives 8.
            const int width = 6;
            var mass = DecimalPlaces;

            if (MassToCharge)
            {
                height++;
            }

            if (LabelResolution)
            {
                height++;
            }

            if (LabelWidth)
            {
                height++;
            }

            if (LabelBaseline)
            {
                height++;
            }

            if (LabelNoise)
            {
                height++;
            }

            // Charge lines forced by marked positions are not counted here.
            if (LabelCharge)
            {
                height++;
            }

            // Each formula line counts once per requested formula, even when fewer candidates
            // exist.
            if (Mass)
            {
                height += 1 * NumberOfFormulasToDisplay;
            }

            if (RdbEquivalents)
            {
                height += 1 * NumberOfFormulasToDisplay;
            }

            if (DeltaMass)
            {
                height += 1 * NumberOfFormulasToDisplay;
            }

            size.Height += height;
            size.Width += mass + width;

            return size;
        }

        /// <summary>
        /// Returns the x positions of peaks that the test label should not be printed on to prevent overlaps
        /// </summary>
        public DoubleRange[] GetReplacementLabelPoints(int traceId, double startXRange, double endXRange)
        {
            // Only peaks within the range whose intensity and label mass are both above zero are
            // returned.
            if (chargeLabels.ContainsKey(traceId))
            {
                var ranges = new List<DoubleRange>();
                var labels = chargeLabels[traceId];
                foreach (var xData in labels.Keys)
                {
                    if (xData <= endXRange && xData >= startXRange && (double)labels[xData][IntensityIndex] > 0
                        && ((double)labels[xData][IntensityIndex] > 0) && (double)labels[xData][LabelIndex] > 0)
                    {
                        // Each range pairs the label mass with the intensity.
                        ranges.Add(new DoubleRange((double)labels[xData][LabelIndex], (double)labels[xData][IntensityIndex]));
                    }
                }

                return ranges.ToArray();
            }

            // A trace with no stored states returns null, not an empty array.
            return null;
        }

        /// <summary>
        /// Returns whether a trace has custom labels to add to it.
        /// </summary>
        public bool HasCustomLabels(int traceId)
        {
            return true;
        }

        /// <inheritdoc />
        public bool LabelAboveGraph()
        {
            return true;
        }
        #endregion Public Methods
    }
}

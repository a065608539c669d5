// Stand-in for the vendor's scan-filter parser (ScanDefinition, Precursor), written from the callers in this
// repository. The text has the form "FTMS + p ESI d Full ms2 445.12@hcd35.00 [100.00-500.00]": analyzer,
// polarity, data type (c/p), ionisation, MS order, one "mass@activationEnergy" per reaction and
// the mass ranges in brackets. GetFilterFromString of the raw-file stand-in returns the same object.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using BrimerelValvovia.CommonCore.Data.FilterEnums;
using BrimerelValvovia.CommonCore.Data.Interfaces;

namespace BrimerelValvovia.CommonCore.Data.Business
{
    public class Precursor : IReaction
    {
        public double Mass { get; set; }

        public ActivationType ActivationType { get; set; }

        public double ActivationEnergy { get; set; }

        double IReaction.PrecursorMass => Mass;

        double IReaction.CollisionEnergy => ActivationEnergy;
    }

    public class ScanDefinition : IScanFilter
    {
        private static readonly Dictionary<string, MassAnalyzerType> Analyzers = new Dictionary<string, MassAnalyzerType>(StringComparer.OrdinalIgnoreCase)
        {
            { "FTMS", MassAnalyzerType.MassAnalyzerFTMS }, { "ITMS", MassAnalyzerType.MassAnalyzerITMS }, { "TQMS", MassAnalyzerType.MassAnalyzerTQMS },
            { "SQMS", MassAnalyzerType.MassAnalyzerSQMS }
        };

        private static readonly Dictionary<string, IonizationModeType> Ionizations = new Dictionary<string, IonizationModeType>(StringComparer.OrdinalIgnoreCase)
        {
            { "CI", IonizationModeType.ChemicalIonization }, { "ESI", IonizationModeType.ElectroSpray },
            { "APCI", IonizationModeType.AtmosphericPressureChemicalIonization }, { "NSI", IonizationModeType.NanoSpray }
        };

        private static readonly Dictionary<string, ActivationType> Activations = new Dictionary<string, ActivationType>(StringComparer.OrdinalIgnoreCase)
        {
            { "cid", ActivationType.CollisionInducedDissociation }, { "mpd", ActivationType.MultiPhotonDissociation },
            { "ecd", ActivationType.ElectronCaptureDissociation }, { "etd", ActivationType.ElectronTransferDissociation },
            { "hcd", ActivationType.HigherEnergyCollisionalDissociation }, { "uvpd", ActivationType.UltraVioletPhotoDissociation }
        };

        public ScanDefinition()
        {
            MassAnalyzer = MassAnalyzerType.Any;
            Polarity = Polarity.Any;
            ScanData = ScanDataType.Any;
            IonizationMode = IonizationModeType.Any;
            MsOrder = 1;
            Precursors = new List<Precursor>();
            Ranges = new Range[0];
        }

        public MassAnalyzerType MassAnalyzer { get; set; }

        public Polarity Polarity { get; set; }

        public ScanDataType ScanData { get; set; }

        public IonizationModeType IonizationMode { get; set; }

        public int MsOrder { get; set; }

        public List<Precursor> Precursors { get; set; }

        public Range[] Ranges { get; set; }

        PolarityType IScanFilter.Polarity => Polarity == Polarity.Positive ? PolarityType.Positive : Polarity == Polarity.Negative ? PolarityType.Negative : PolarityType.Any;

        IReaction IScanFilter.GetReaction(int index)
        {
            return index >= 0 && index < Precursors.Count ? Precursors[index] : new Precursor();
        }

        /// <summary>Parses a filter text; unknown words are skipped, so a null or empty text gives the defaults.</summary>
        public static ScanDefinition FromString(string filter)
        {
            var definition = new ScanDefinition();
            if (string.IsNullOrWhiteSpace(filter))
            {
                return definition;
            }

            var ranges = new List<Range>();
            foreach (Match bracket in Regex.Matches(filter, @"\[([^\]]*)\]"))
            {
                foreach (var part in bracket.Groups[1].Value.Split(','))
                {
                    var m = Regex.Match(part, @"^\s*([0-9.Ee+]+)\s*-\s*([0-9.Ee+]+)\s*$");
                    if (m.Success)
                    {
                        ranges.Add(new Range(ParseNumber(m.Groups[1].Value), ParseNumber(m.Groups[2].Value)));
                    }
                }
            }
            definition.Ranges = ranges.ToArray();

            bool orderGiven = false;
            foreach (var token in Regex.Replace(filter, @"\[[^\]]*\]", " ").Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Match order;
                if (Analyzers.TryGetValue(token, out var analyzer))
                    definition.MassAnalyzer = analyzer;
                else if (token == "+")
                    definition.Polarity = Polarity.Positive;
                else if (token == "-")
                    definition.Polarity = Polarity.Negative;
                else if (token == "c" || token == "p")
                    definition.ScanData = token == "c" ? ScanDataType.Centroid : ScanDataType.Profile;
                else if (Ionizations.TryGetValue(token, out var ionization))
                    definition.IonizationMode = ionization;
                else if ((order = Regex.Match(token, @"^ms(\d*)$", RegexOptions.IgnoreCase)).Success)
                {
                    definition.MsOrder = order.Groups[1].Value.Length == 0 ? 1 : int.Parse(order.Groups[1].Value, CultureInfo.InvariantCulture);
                    orderGiven = true;
                }
                else if (token.Contains("@"))
                    AddReactions(definition, token);
            }
            if (!orderGiven && definition.Precursors.Count > 0)
            {
                definition.MsOrder = definition.Precursors.Count + 1;
            }
            return definition;
        }

        /// <summary>"445.12@hcd35.00" or, for several activations of one precursor, "445.12@cid35.00@hcd20.00".</summary>
        private static void AddReactions(ScanDefinition definition, string token)
        {
            var parts = token.Split('@');
            if (!double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double mass))
            {
                return;
            }
            foreach (var part in parts.Skip(1))
            {
                var m = Regex.Match(part, @"^([a-zA-Z]+)([0-9.]*)$");
                var precursor = new Precursor { Mass = mass, ActivationType = ActivationType.Any };
                if (m.Success && Activations.TryGetValue(m.Groups[1].Value, out var activation))
                {
                    precursor.ActivationType = activation;
                }
                if (m.Success && m.Groups[2].Value.Length > 0)
                {
                    precursor.ActivationEnergy = ParseNumber(m.Groups[2].Value);
                }
                definition.Precursors.Add(precursor);
            }
        }

        private static double ParseNumber(string text)
        {
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}

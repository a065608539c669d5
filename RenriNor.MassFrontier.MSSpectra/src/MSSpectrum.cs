using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using RenriNor.Helper;
using RenriNor.MassFrontier.CommonInfo;
using RenriNor.MassFrontier.MSSpectra.Generic;

namespace RenriNor.MassFrontier.MSSpectra
{
    /// <summary>
    /// The spectrum of the library: ExMSPeak peaks in a notifying array, with its info records
    /// and activation list. It notes changes of peaks, ion activations and properties since it
    /// was created or loaded.
    /// </summary>
    public class MSSpectrum : ShortMSSpectrum<ExMSPeak, NotificationHugePeakArray<ExMSPeak>>
    {
        private NotificationHugePeakArray<ExMSPeak> watchedPeaks;
        private IonActivations watchedIonActivations;
        private bool peakWasModified;
        private bool ionActivationsWereModified;
        private string savedProperties;

        public MSSpectrum()
            : this(false)
        {
        }

        /// <summary>
        /// With suppressEvents the peak array raises no change events, so peak edits are not noted.
        /// </summary>
        public MSSpectrum(bool suppressEvents)
        {
            _peaks = new NotificationHugePeakArray<ExMSPeak>(suppressEvents);
            Infos = new MSSpectrumInfos();
            ActivationArr = new List<double>();
            WatchChanges();
        }

        public MSSpectrumInfos Infos { get; private set; }

        public List<double> ActivationArr { get; set; }

        protected override BaseMSSpectrum<ExMSPeak, NotificationHugePeakArray<ExMSPeak>> Alloc()
        {
            return new MSSpectrum(_peaks.SuppressEvents);
        }

        public bool PeakWasModified()
        {
            return peakWasModified || !ReferenceEquals(watchedPeaks, _peaks);
        }

        public bool IonActivationsWereModified()
        {
            return ionActivationsWereModified || !ReferenceEquals(watchedIonActivations, IonActivations);
        }

        public bool PropertyWasModified()
        {
            return PropertyState() != savedProperties;
        }

        public override void LoadFromStream(BinaryReader reader)
        {
            base.LoadFromStream(reader);
            WatchChanges();
        }

        private string PropertyState()
        {
            return string.Join("|", Polarity, Analyzer, Postprocessing, SpectrumKind, ScanNo, DbId,
                Precursor?.XPos, Precursor?.XMin, Precursor?.XMax);
        }

        private void WatchChanges()
        {
            if (watchedPeaks != null) watchedPeaks.CollectionChanged -= OnPeaksChanged;
            if (watchedIonActivations != null) watchedIonActivations.PropertyChanged -= OnIonActivationsChanged;
            watchedPeaks = _peaks;
            watchedIonActivations = IonActivations;
            watchedPeaks.CollectionChanged += OnPeaksChanged;
            watchedIonActivations.PropertyChanged += OnIonActivationsChanged;
            peakWasModified = false;
            ionActivationsWereModified = false;
            savedProperties = PropertyState();
        }

        private void OnPeaksChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            peakWasModified = true;
        }

        private void OnIonActivationsChanged(object sender, PropertyChangedEventArgs e)
        {
            ionActivationsWereModified = true;
        }
    }

    /// <summary>
    /// The info records of a spectrum.
    /// </summary>
    public class MSSpectrumInfos : List<MSSpectrumCommonInfo>
    {
        public bool WasModified()
        {
            return this.Any(info => info.WasModified);
        }

        /// <summary>
        /// Adds the records not held yet.
        /// </summary>
        public void UnionWith(IEnumerable<MSSpectrumCommonInfo> infos)
        {
            AddRange(infos.Where(info => !Contains(info)).ToList());
        }
    }
}

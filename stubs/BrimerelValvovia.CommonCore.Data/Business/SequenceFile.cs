// Stand-in for the vendor's sequence-file access (SequenceFileReaderFactory, SequenceFileWriterFactory,
// SampleInformation), written from the callers in 023. The vendor's binary sequence format cannot be read here;
// the stand-in keeps a sequence as XML: its user labels and, per sample, raw file, path, id, name, weight and
// the five user texts.
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using BrimerelValvovia.CommonCore.Data.Interfaces;

namespace BrimerelValvovia.CommonCore.Data.Business
{
    public class SampleInformation
    {
        public string RawFileName { get; set; } = string.Empty;

        public string Path { get; set; } = string.Empty;

        public string SampleId { get; set; } = string.Empty;

        public string SampleName { get; set; } = string.Empty;

        public double SampleWeight { get; set; }

        public string[] UserText { get; set; } = new string[5];
    }

    public class SequenceInfo
    {
        public string[] UserLabel { get; set; } = new string[5];
    }

    public class SequenceFile : ISequenceFileWriter
    {
        [XmlIgnore]
        public string FileName { get; set; }

        public SequenceInfo Info { get; set; } = new SequenceInfo();

        public List<SampleInformation> Samples { get; set; } = new List<SampleInformation>();

        IEnumerable<SampleInformation> ISequenceFileAccess.Samples => Samples;

        internal static SequenceFile Load(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                var file = (SequenceFile)new XmlSerializer(typeof(SequenceFile)).Deserialize(stream);
                file.FileName = fileName;
                return file;
            }
        }

        public void Save()
        {
            using (var stream = File.Create(FileName))
            {
                new XmlSerializer(typeof(SequenceFile)).Serialize(stream, this);
            }
        }

        public void Dispose()
        {
        }
    }

    public static class SequenceFileReaderFactory
    {
        public static ISequenceFileAccess ReadFile(string fileName)
        {
            return SequenceFile.Load(fileName);
        }
    }

    public static class SequenceFileWriterFactory
    {
        /// <summary>A writer for the file; with openExisting an existing file's labels and samples are loaded first.</summary>
        public static ISequenceFileWriter CreateSequenceFileWriter(string fileName, bool openExisting)
        {
            return openExisting && File.Exists(fileName) ? SequenceFile.Load(fileName) : new SequenceFile { FileName = fileName };
        }
    }
}

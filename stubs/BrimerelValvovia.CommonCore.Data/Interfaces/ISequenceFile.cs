// Stand-in for the vendor's sequence-file interfaces, written from the callers in 023.
using System;
using System.Collections.Generic;
using BrimerelValvovia.CommonCore.Data.Business;

namespace BrimerelValvovia.CommonCore.Data.Interfaces
{
    public interface ISequenceFileAccess
    {
        SequenceInfo Info { get; }

        IEnumerable<SampleInformation> Samples { get; }
    }

    public interface ISequenceFileWriter : ISequenceFileAccess, IDisposable
    {
        new List<SampleInformation> Samples { get; }

        void Save();
    }
}

using System.Runtime.CompilerServices;

// 004 and 007 read the hidden tables through the embedded-resource reader compiled into this assembly.
[assembly: InternalsVisibleTo("RenriNor.MassFrontier.MSSpectra.Algorithms")]
[assembly: InternalsVisibleTo("EmbeddedData")]

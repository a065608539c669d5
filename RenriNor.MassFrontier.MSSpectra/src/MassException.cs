using System;

namespace RenriNor.MassFrontier.MSSpectra
{
    /// <summary>
    /// Raised when a peak or mass is not found in a spectrum.
    /// </summary>
    public class MassException : Exception
    {
        public MassException(string message)
            : base(message)
        {
        }
    }
}

using System;

namespace Singletons
{
    /// <summary>
    /// Call proxies whose target method is resolved from the hidden embedded table, which is not
    /// in the repo; the target is not named here.
    /// </summary>
    internal static class BaselineTable
    {
        internal static double Invoke(double value)
        {
            throw new NotSupportedException(SingletonHolder096.HiddenTarget);
        }
    }

    internal static class SingletonHolder096
    {
        internal const string HiddenTarget = "The call target is held in the hidden embedded table.";

        internal static double Invoke(double value, int count)
        {
            throw new NotSupportedException(HiddenTarget);
        }
    }

    internal static class SingletonHolder1172
    {
        internal static double Invoke(double value)
        {
            throw new NotSupportedException(SingletonHolder096.HiddenTarget);
        }
    }
}

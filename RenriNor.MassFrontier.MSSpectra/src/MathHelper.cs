namespace RenriNor.MassFrontier.MSSpectra
{
    internal static class MathHelper
    {
        /// <summary>
        /// Replaces the first count values by their forward differences, values[i + 1] - values[i];
        /// the last of them becomes 0.
        /// </summary>
        internal static void DiffDiscInt(int[] values, int count)
        {
            for (int i = 0; i < count - 1; i++)
                values[i] = values[i + 1] - values[i];
            if (count > 0)
                values[count - 1] = 0;
        }
    }
}

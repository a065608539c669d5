namespace BrimerelValvovia.ElementalComposition.Interfaces
{
    public interface IElementalCompDataManager
    {
        /// <summary>
        /// Create a copy of the current elemental composition default parameters
        /// </summary>
        /// <returns>Returns a copy of the current elemental composition default parameters</returns>
        IElementalCompositionParams CreateDefaultElementalCompositionParams();
    }
}

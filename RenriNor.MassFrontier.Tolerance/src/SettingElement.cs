namespace RenriNor.Settings
{
    /// <summary>
    /// Base of a settings element. Reading Default resets this instance to its default values
    /// and returns it.
    /// </summary>
    public abstract class SettingElement<T> where T : SettingElement<T>
    {
        protected abstract T SetDefault();

        public T Default
        {
            get { return SetDefault(); }
        }
    }
}

/*
 * Declares deep cloning, untyped and in a covariant generic form for reference types.
 */
namespace RenriNor.Interfaces
{
    public interface IDeepCloneable
    {
        
        object DeepClone();
    }
    
    public interface IDeepCloneable<out T> : IDeepCloneable where T: class
    {
        
        new T DeepClone();
    }
}

namespace Velletra.Base.Serialization
{
    /// <summary>
    /// An object that makes a copy of itself.
    /// </summary>
    public interface IDuplicatable<T>
    {
        T Duplicate();
    }
}

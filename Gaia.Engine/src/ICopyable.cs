/*
 * Lets a type copy itself into an out variable of type T.
 */
namespace Gaia.Engine
{
    public interface ICopyable<T>
    {
        void CopyTo(out T other);
    }
}

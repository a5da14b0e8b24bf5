/*
 * Generic range contract: draw a random value, test for zero, and test membership.
 */
namespace Common.Types
{
    public interface IRangeValue<T>
    {
        T GetRandom();
        bool IsZero();
        bool Contains(T value);
    }
}

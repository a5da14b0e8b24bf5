/*
 * Declares one check that grid values implement, reporting whether a value is free.
 */
namespace Common.Types
{
    public interface IGridValue
    {
        bool IsGridValueFree();
    }
}

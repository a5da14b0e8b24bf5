/*
 * Cabin lift view alert levels: normal, warning, danger.
 */
namespace View
{
    public enum CabinLiftViewState
    {
        NORMAL,
        WARNING,
        DANGER
    }
}

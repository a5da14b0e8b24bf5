/*
 * Comparison operators: equal, not equal, GT and LE, each with an or-equal variant.
 */
namespace App.Game.Context
{
    public enum GameContextCompareKind
    {
        EQ,
        NOT_EQ,
        GT,
        GT_EQ,
        LE,
        LE_EQ,
    }
}

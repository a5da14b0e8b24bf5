/*
 * Station view modes; VIEW aliases DEFAULT (0) and BUILD is 1.
 */
namespace App.View.Space
{
    public enum SpaceStationViewMode
    {
        DEFAULT,
        BUILD,
        VIEW = DEFAULT
    }
}

/*
 * Where a body piece attaches: root, head or body.
 */
namespace DataTypes
{
    public enum AlienRaceBodyPieceLocation
    {
        ROOT,
        HEAD,
        BODY
    }
}

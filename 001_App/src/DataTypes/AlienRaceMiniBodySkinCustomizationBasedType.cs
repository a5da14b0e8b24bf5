/*
 * Picks whether mini body skin customization follows the costume or the head.
 */
namespace DataTypes
{
    public enum AlienRaceMiniBodySkinCustomizationBasedType
    {
        COSTUME,
        HEAD,
    }
}

/*
 * Kinds of story resource, with Custom first so it is the zero default. Values follow declaration
 * order, so inserting or reordering entries shifts every later value in any stored integer.
 */
namespace App.DataTypes.Story
{
    public enum StoryResourceKind
    {
        Custom,
        Money,
        Mood,
        Patience,
        Strength,
        Food,
        Wash,
        Noise,
        Smell,
        Beauty,
        DNA,
        Software,
        Report,
        Garbage,
        Battery,
        Goods,
        Spares,
        GalacticIteration,
        Friendliness,
        Intelligence,
        Usefulness,
        BatteryMax,
        GoodsMax,
        SparesMax,
        StrengthMax,
        Parasite,
        Charge,
        Health,
        Drink,
        Knowledge,
        Document,
        Flame,
        FlamePower,
        FlameMax,
        Sleep,
        BioTest,
        CyberTest,
    }
}

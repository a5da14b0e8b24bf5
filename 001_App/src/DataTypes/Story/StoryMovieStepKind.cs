/*
 * Kinds of movie step: text variants, previous, or prefab.
 */
namespace App.DataTypes.Story
{
    public enum StoryMovieStepKind
    {
        TEXT,
        IMAGE_TEXT,
        ANIMATION_TEXT,
        SCENE_TEXT,
        PREVIOUS,
        PREFAB,
    }
}

/*
 * What happens when a move finishes: nothing, load scene, or show movie.
 */
namespace App.DataTypes.Story
{
    public enum StoryMoveFinishAction
    {
        NONE,
        LOAD_SCENE,
        SHOW_MOVIE
    }
}

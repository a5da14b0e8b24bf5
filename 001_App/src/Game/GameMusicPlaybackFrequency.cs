/*
 * Music playback frequency in rising order, from never to always.
 */
namespace App.Game
{
    public enum GameMusicPlaybackFrequency
    {
        NEVER,
        RARELY,
        MEDIUM,
        OFTEN,
        ALWAYS,
    }
}

namespace App.Game
{
    public partial class GameMusicController
    {
        /// <summary>
        /// The startup music opens the scene when asked for and music is not switched off; it then
        /// stays out of the first playlist.
        /// </summary>
        void Start()
        {
            if (startWithMusic && realStartupMusic &&
                GameMusicOptions.PlaybackFrequency.Value != GameMusicPlaybackFrequency.NEVER)
            {
                NextPlay(realStartupMusic);
            }
        }

        /// <summary>
        /// Seconds of silence between tracks for the saved frequency, one drawn per pause; NEVER
        /// has none.
        /// </summary>
        float[] FindPauseTimeOptions()
        {
            switch (GameMusicOptions.PlaybackFrequency.Value)
            {
                case GameMusicPlaybackFrequency.ALWAYS: return new[] { 1f, 3f, 5f };
                case GameMusicPlaybackFrequency.OFTEN: return new[] { 30f, 60f, 90f };
                case GameMusicPlaybackFrequency.MEDIUM: return new[] { 120f, 180f, 300f };
                case GameMusicPlaybackFrequency.RARELY: return new[] { 300f, 600f, 900f };
                default: return null;
            }
        }
    }
}

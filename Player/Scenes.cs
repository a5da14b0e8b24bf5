namespace Player
{
    /// <summary>
    /// The table of scene builders: what each of the game's scenes holds (the game's own components that its code
    /// looks up there). The game's scenes join as their components come into the build.
    /// </summary>
    public static class Scenes
    {
        public static void Register()
        {
        }
    }
}

namespace App.Game.Command
{
    /// <summary>
    /// A command that acts on one entry, such as the flight a radio option answers for.
    /// </summary>
    public delegate void CommandEntry<in T>(T entry);
}

/*
 * Radio signal priorities; the values do not rank urgency, since LOW comes after HIGH.
 */
namespace App.Game.Radio
{
    public enum GameRadioSignalPriority
    {
        UNKNOWN,
        REGULAR,
        HIGH,
        LOW,
        IMPORTANT,
        SYSTEMS_NOTIFICATION
    }
}

/*
 * Hatch direction: in or out.
 */
namespace App.View.Table
{
    public enum TableHatchMode
    {
        IN,
        OUT,
    }
}

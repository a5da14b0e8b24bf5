/*
 * Stat view contract: inspect a value, show, close with an optional manual flag, and hide.
 */
namespace App.View
{
    public interface IAbstractStatView
    {
        void TryInspect(object value);

        void Show();

        void Close(bool manualClicked = false);

        void Hide();
    }
}

namespace App.View.UX
{
    public partial class GameStationResourceView
    {
        /// <summary>
        /// The resource's icon and how much of it the station's working objects hold together.
        /// </summary>
        private void Render()
        {
            if (!resource) return;
            if (uiIcon) uiIcon.sprite = resource.ViewUiIcon;
            if (uiValue) uiValue.text = resource.FormatValue(station.Try(out var instance) ? instance.GetResourceValueOfAllObjects(resource) : 0);
        }
    }
}

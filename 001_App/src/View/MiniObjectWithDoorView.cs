/*
 * Shows the door sprite only while the station object is in use, switching it on each Refresh.
 * Render leaves it as it was.
 */
using App.DataTypes.Story.StationObject;
using static App.Game.GameSpaceStation;
using Common.Unity;
using Common.Unity.Attributes;
using UnityEngine;

namespace App.View
{
    [UseInjectionOnlyInEditor]
    public class MiniObjectWithDoorView : AbstractComponent, IMiniObjectView, IMiniObjectViewRefreshable
    {
        [SerializeField]
        [Member("door")]
        private SpriteRenderer door;

        public void Render(StoryStationObject objectType)
        {
        }

        public void Refresh(StationObjectInfo objectInfo)
        {
            door.gameObject.SetActive(objectInfo.IsUsing);
        }
    }
}

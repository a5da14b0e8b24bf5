/*
 * Renders one station object in an unlock list: on top of the base item, it shows an availability
 * icon, an allowed or forbidden marker, and a rich-text tooltip.
 */
using App.Game;
using Common.DI;
using Common.Unity;
using Common.Unity.Attributes;
using Common.UX;
using UnityEngine.UI;

namespace App.View.Game
{
    [UseInjectionOnlyInEditor(WithoutEventBinding = true)]
    public class GameTechUnlockObjectView : ListViewItemView
    {
        [UnityEngine.SerializeField,Member("Availability")]
        private Image availability;
        [UnityEngine.SerializeField,Member("Availability.forbidden")]
        private Image availabilityForbidden;
        [UnityEngine.SerializeField,Member("Availability.allowed")]
        private Image availabilityAllowed;
        [UnityEngine.SerializeField,Autowired(AutowiredType.ContextLookup)]
        private Common.Tooltip tooltip;
        
        public override void Render()
        {
            base.Render();
            // Items whose value is not a station object get only the base rendering.
            if (Item?.Value is not DataTypes.Story.StationObject.StoryStationObject spec)
            {
                return;
            }

            DataTypes.Story.StationObject.StoryStationObjectAvailabilitySpec availabilitySpec =
                spec.AvailabilitySpec;
            DataTypes.Story.StationObject.StoryStationObjectProductionSpec productionSpec = spec.ProductionSpec;
            DataTypes.Story.StationObject.StoryStationObjectStorageSpec storageSpec = spec.StorageSpec;

            // The icon shows if availability is enabled, if the object stores resources, or if it
            // has production effects and a production icon.
            availability.gameObject.SetActive(availabilitySpec.Enabled  ||
                                              storageSpec.Resources.Count > 0 ||
                                              (productionSpec.ResourceEffects.IsNotEmpty() && productionSpec.Icon));

            // Sprite priority runs availability icon, then production icon, then the first stored
            // resource's UI icon. For example, disabled availability with no effects but with
            // stored resources uses that resource's icon.
            availability.sprite = availabilitySpec.Enabled
                ? availabilitySpec.Icon
                : productionSpec.ResourceEffects.IsNotEmpty()
                    ? productionSpec.Icon
                    : null;

            if (availability.sprite == null && storageSpec.Resources.Count > 0)
            {
                availability.sprite = storageSpec.Resources[0].ViewUiIcon;
            }

            // Resizes the image to the chosen sprite's own pixel size.
            availability.SetNativeSize();
            // Markers appear only when availability is enabled and ShowingModificator is set;
            // Forbidden picks which one shows.
            availabilityForbidden.gameObject.SetActive(availabilitySpec.Enabled && availabilitySpec.Forbidden && availabilitySpec.ShowingModificator);
            availabilityAllowed.gameObject.SetActive(availabilitySpec.Enabled && !availabilitySpec.Forbidden && availabilitySpec.ShowingModificator);

            if (tooltip)
            {
                tooltip.Text = spec.ToRichText();
            }
        }
    }
}

/*
 * Renders a station object's availability sign: when the spec is enabled, the icon takes the
 * spec's sprite and at most one of two markers, forbidden or allowed, is lit.
 */
namespace App.View
{ 
  using UnityEngine;
  using App.DataTypes.Story;
  using Common.Unity;
  using Common.Unity.Attributes;
  using App.DataTypes.Story.StationObject;

  [UseInjectionOnlyInEditor(WithoutEventBinding = true)]
  public class MiniSignObjectView : AbstractComponent, IMiniObjectView
  {
    [SerializeField, Member("forbidden")] private SpriteRenderer forbidden;
    [SerializeField, Member("allowed")] private SpriteRenderer allowed;
    [SerializeField, Member("icon")] private SpriteRenderer icon;

    public void Render(StoryStationObject objectType)
    {
      var availabilitySpec = objectType.AvailabilitySpec;
      // A disabled spec leaves every renderer untouched, so whatever an earlier call set stays on
      // screen.
      if (availabilitySpec.Enabled)
      {
        icon.sprite = availabilitySpec.Icon;
        // Both markers are optional in the prefab, hence the checks; when ShowingModificator is
        // false both are hidden.
        if (forbidden)
        {
          forbidden.gameObject.SetActive(availabilitySpec.Forbidden && availabilitySpec.ShowingModificator);
        }
        if (allowed)
        {
          allowed.gameObject.SetActive(!availabilitySpec.Forbidden && availabilitySpec.ShowingModificator);
        }
      }
    }
  }
}

/*
 * Draws a storage object as a row of boxes filled in proportion to its stock of one resource.
 * Render skins every box with that resource's sprites once and hides them all; Tick, given the
 * live object, then switches on as many boxes as the current amount fills. Both pick the resource
 * the same way, preferring one set in the inspector.
 */
namespace App.View
{
  using System;
  using System.Collections.Generic;
  using App.DataTypes.Story;
  using static App.Game.GameSpaceStation;
  using Common.Unity;
  using Common.Unity.Attributes;
  using Common.Unity.Ext;
  using UnityEngine;

  [UseInjectionOnlyInEditor(WithoutEventBinding = true)]
  public class MiniStorageObjectView : AbstractComponent, IMiniObjectView, IMiniObjectViewTickable
  {
    [SerializeField] private List<Transform> boxes = new List<Transform>();
    
    [SerializeField] private StoryResource customStorageResource;

    private bool rendered;
    
    public void Render(DataTypes.Story.StationObject.StoryStationObject objectType)
    {
      // The flag turns later Render calls into no-ops, so the sprites are set only on the first
      // call.
      if (rendered) return;
      rendered = true;
      var storageResource = FetchStorageResource(objectType);
      boxes.ForEach(it =>
        {
          if (storageResource != null && it.TryGetComponent(out SpriteRenderer itSprite))
          {
            itSprite.sprite = storageResource.ViewItemSprite;
          }
          if (storageResource != null && it.TryFindDeepChild("Content", out SpriteRenderer itContentSprite))
          {
            if (storageResource.ViewItemWithIcon)
            {
              itContentSprite.gameObject.SetActive(true);
              itContentSprite.sprite = storageResource.ViewUiIcon;
            }
            else
            {
              itContentSprite.gameObject.SetActive(false);
            }
          }
          it.gameObject.SetActive(false);
        }
      );
    }

    private StoryResource FetchStorageResource(DataTypes.Story.StationObject.StoryStationObject objectType)
    {
      if (customStorageResource) return customStorageResource;

      // Fallback order: the first storage resource, else the type of the first production effect,
      // else the first session production effect; with none of these the result is null and Render
      // and Tick leave the boxes alone.
      var storageResource = objectType.StorageSpec.Resources.Count > 0? objectType.StorageSpec.Resources[0] :
        objectType.ProductionSpec.ResourceEffects.GetFirst()?.Type;
              
      if (storageResource == null && objectType.ProductionSpec.SessionProductionEffects.Count > 0)
      {
        storageResource = objectType.ProductionSpec.SessionProductionEffects[0];
      }
      return storageResource;
    }

    public void Tick(StationObjectInfo objectInfo)
    {
      var storageResource = FetchStorageResource(objectInfo.Type);
      if (storageResource != null)
      {
        try
        {
          var value = objectInfo.Resources.Get(storageResource).Value;
          // max is one box's share of the capacity: the resource's maximum divided by the number
          // of boxes.
          var max = objectInfo.Resources.GetMax(storageResource) / boxes.Count;
          for (var i = 0; i < boxes.Count; i++)
          {
            // Box i shows when the value is nonzero and max * i + 1 <= value; with a share of 10
            // and a value of 15, box 0 (1) and box 1 (11) show while box 2 (21) stays hidden.
            boxes[i].gameObject.SetActive(value != 0 && !(max * i + 1 > value));
          }
        }
        catch (ArgumentException e)
        {
          // Only an ArgumentException from this block is caught; it is logged with this view's
          // object name instead of breaking the tick.
          Debug.LogError($"{nameof(MiniStorageObjectView)} {name}: {e.Message}");
        }
      }
    }
  }
}

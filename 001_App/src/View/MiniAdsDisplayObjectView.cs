/*
 * Ad-screen view for a station object. Render shows the object type's sprite and registers both
 * renderers for outlining. Each Tick shows the content only while the object can work and, outside
 * the building state, sometimes swaps in a random slide.
 */
using System;
using App.BehaviourX;
using App.DataTypes.Story.StationObject;
using App.Game;
using static App.Game.GameSpaceStation;
using App.Game.Visit;
using App.Game.Visit.Goal;
using App.Systems.Components;
using Common;
using Common.Types;
using Common.Unity;
using Common.Unity.Attributes;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using Random = Common.GameRandom;

namespace App.View
{
    [UseInjectionOnlyInEditor(WithoutEventBinding = true)]
    public class MiniAdsDisplayObjectView : AbstractComponent, IMiniObjectView, IMiniObjectViewTickable
    {
        [Member("content", Required = true)] [SerializeField]
        private SpriteRenderer content;

        [Member("gfx", Required = true)] [SerializeField]
        private SpriteRenderer gfx;

        [SerializeField] private Sprite[] slides;


        public void Render(StoryStationObject objectType)
        {
            content.sprite = objectType.Sprite;
            content.gameObject.SetActive(true);
            if (TryGetComponent(out InteractiveObject2D interactableObject))
            {
                interactableObject.OutlineSprites = new SpriteRenderer[] {content, gfx};
            }
        }

        public void Tick(StationObjectInfo objectInfo)
        {
            content.gameObject.SetActive(objectInfo.IsAbleToWorking);

            // A roll from 0 to 100 is compared with a threshold drawn from 30 to 65, so a random
            // slide replaces the sprite on roughly 30 to 65 percent of non-building ticks. A
            // failed roll keeps the current sprite, and the building state clears it.
            if (objectInfo.State != StationObjectInfoState.BUILDING && Random.Default.Range(0, 100) < Random.Default.Range(30, 65))
            {
                content.sprite = slides[Random.Default.Range(0, slides.Length)];
            }
            else if (objectInfo.State == StationObjectInfoState.BUILDING)
            {
                content.sprite = null;
            }
        }
    }
}

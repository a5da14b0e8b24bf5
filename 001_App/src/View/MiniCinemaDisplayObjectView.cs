/*
 * Cinema-screen view that cycles through slides in order while the object can work, is in a normal
 * state and has at least one session visit. Tick advances a counter on each call and moves to the
 * next slide once the counter reaches slideTickDuration, wrapping to the first slide after the
 * last. Any other state resets the cycle and clears the sprite.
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
    [UseInjectionOnlyInEditor]
    public class MiniCinemaDisplayObjectView : AbstractComponent, IMiniObjectView, IMiniObjectViewTickable
    {
        [SerializeField] private int slideTickDuration = 5;
        
        [SerializeField]
        [Member("content", Required = true)] private SpriteRenderer content;
        [SerializeField]
        [Member("gfx", Required = true)] private SpriteRenderer gfx;
        
        [Space]
        [SerializeField] private Sprite[] slides;

        /// <summary>
        /// -1 means no slide has been shown yet, so the first advance lands on index 0.
        /// </summary>
        private int slideIndex = -1;
        private int slideTime = 0;

        public void Render(StoryStationObject objectType)
        {
            content.sprite = objectType.Sprite;
            if (TryGetComponent(out InteractiveObject2D interactableObject))
            {
                interactableObject.OutlineSprites = new SpriteRenderer[] {content, gfx};
            }
        }

        public void Tick(StationObjectInfo objectInfo)
        {
            content.gameObject.SetActive(objectInfo.IsAbleToWorking);

            if (objectInfo.IsAbleToWorking && objectInfo.HasNormalState && objectInfo.SessionVisits.Count > 0) 
            {
                // With slideTickDuration 5, the counter climbs from 0 to 5 over five ticks, and
                // the sixth tick advances the slide and resets the counter, so each slide holds
                // for six ticks.
                if (slideTime >= slideTickDuration)
                {
                    slideTime = 0;
                    ++slideIndex;
                    if (slideIndex >= slides.Length)
                    {
                        slideIndex = 0;
                    }

                    content.sprite = slides[slideIndex];
                }
                else
                {
                    ++slideTime;
                }
            }
            else
            {
                slideIndex = -1;
                slideTime = 0;
                content.sprite = null;
            }
        }
    }
}

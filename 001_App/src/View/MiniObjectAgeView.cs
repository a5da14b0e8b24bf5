/*
 * Swaps a sprite by object age. Render shows the default stage, and Tick and Refresh pick the last
 * stage whose Age the object has reached, falling back to the default stage.
 */
using System;
using App.DataTypes.Story.StationObject;
using App.Game;
using static App.Game.GameSpaceStation;
using UnityEngine;

namespace App.View
{
    public class MiniObjectAgeView : MonoBehaviour, IMiniObjectView, IMiniObjectViewTickable, IMiniObjectViewRefreshable
    {
        [Serializable]
        public class Stage
        {
            public int Age;
            public Sprite Sprite;
        }

        [SerializeField] private Stage[] stages = Array.Empty<Stage>();

        [SerializeField] private Stage defaultStage;

        [Space] [SerializeField] private SpriteRenderer spriteRenderer;

        public void Render(StoryStationObject objectType)
        {
            spriteRenderer.sprite = defaultStage.Sprite;
        }

        public void Tick(StationObjectInfo objectInfo)
        {
            var currentStage = defaultStage;
            // Scanning from the end expects stages in ascending Age. With ages 0, 10 and 30, an
            // age of 15 stops at 10, and an age below every entry keeps the default.
            for (var i = stages.Length - 1; i >= 0; --i)
            {
                var stage = stages[i];
                if (objectInfo.Age >= stage.Age)
                {
                    currentStage = stage;
                    break;
                }
            }

            // Assigning only on change avoids rewriting the renderer on every tick.
            if (spriteRenderer.sprite != currentStage.Sprite)
            {
                spriteRenderer.sprite = currentStage.Sprite;
            }
        }

        public void Refresh(StationObjectInfo objectInfo)
        {
            Tick(objectInfo);
        }
    }
}

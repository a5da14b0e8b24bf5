/*
 * Mirrors chosen transforms horizontally for station objects whose type allows flipping. The
 * transforms' starting local positions are cached once, from Awake or Refresh, whichever runs
 * first. Refresh then either mirrors each transform and offsets it by the width of the type's
 * sprite, or restores the cached scale and position.
 */
using App.DataTypes.Story.StationObject;
using App.Game;
using static App.Game.GameSpaceStation;
using DG.Tweening;
using UnityEngine;

namespace App.View
{
    public class MiniHorizontalFlippedObjectView : MonoBehaviour, IMiniObjectView, IMiniObjectViewRefreshable
    {
        public Transform[] FlippableTransforms
        {
            get => flippableTransforms;   
            set => flippableTransforms = value;
        }
        
        [SerializeField] private Transform[] flippableTransforms;
        
        private Vector3[] flippableTransformsLocalPositions;

        private bool initialized = false;

        private void Awake()
        {
            Init();
        }

        private void Init()
        {
            if (initialized)
            {
                return;   
            }
            
            initialized = true;
            // The cached positions are the base for both the flipped and unflipped layouts, so
            // repeated Refresh calls never drift.
            flippableTransformsLocalPositions = new Vector3[flippableTransforms.Length];
            for (var i = 0; i < flippableTransforms.Length; ++i)
            {
                flippableTransformsLocalPositions[i] = flippableTransforms[i].localPosition;
            }
        }


        public void Render(StoryStationObject objectType)
        {
            
        }

        public void Refresh(StationObjectInfo objectInfo)
        {
            // Init guards itself, so this call does nothing if the cache is already filled and
            // fills it otherwise.
            Init();
            
            if (!objectInfo.Type.HorizontalFlippable)
            {
                return;   
            }
            
            for (var i = 0; i < flippableTransforms.Length; ++i)
            {
                var tr = flippableTransforms[i];
                if (objectInfo.ViewHorizontalFlipped)
                {
                    // One plus twice left is (-1, 1, 1), a mirror in x. Mirroring about the pivot
                    // moves the art to the other side, so the position is shifted right by the
                    // sprite width.
                    tr.localScale = Vector3.one + 2 * Vector3.left;
                    tr.localPosition = flippableTransformsLocalPositions[i] + new Vector3(objectInfo.Type.Sprite.bounds.size.x, 0f, 0f);
                }
                else
                {
                    tr.localScale = Vector3.one;
                    tr.localPosition = flippableTransformsLocalPositions[i];
                }
            }
        }
    }
}

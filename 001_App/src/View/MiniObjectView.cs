using System;
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Story.StationObject;
using App.Game;
using static App.Game.GameSpaceStation;
using App.Systems.Components;
using Common;
using Common.Audio;
using Common.Ext;
using Common.GFX;
using Common.Unity;
using Common.Unity.Ext;
using UnityEngine;

namespace App.View
{
    /// <summary>
    /// The view of a station object on the station map: draws the object type's sprites for the
    /// state of its object info, plays the state's sound, and hands ticks, refreshes, sessions and
    /// the time scale to the IMiniObjectView* hooks on the prefab. The sprite's pivot is its
    /// bottom-left corner, as the block pattern places it.
    /// </summary>
    public class MiniObjectView : AbstractComponent
    {
        private const string SoundTag = "object-state";

        /// <summary>
        /// Draws the state sprites. Left empty, the object's own renderer is used; a prefab with no
        /// renderer at all gets one, while custom prefabs that only have child renderers draw
        /// through their hooks.
        /// </summary>
        [SerializeField] private SpriteRenderer gfx;

        private StationObjectInfo info;
        private bool buildMode;
        private int sortingOrder;
        private float timeScale = 1f;
        private ObjectAnimationState state = ObjectAnimationState.NONE;
        private ProcedureSpriteAnimator animator;

        public StoryStationObject ObjectType { get; set; }

        public StoryStationObject.PlaceKindVariant PlaceKind { get; set; }

        /// <summary>
        /// A build preview: it has no object info, shows the still pose and is drawn at once.
        /// </summary>
        public bool BuildMode
        {
            get => buildMode;
            set
            {
                buildMode = value;
                Render();
            }
        }

        /// <summary>
        /// Shifts every renderer by the change, so the prefab's own layering is kept.
        /// </summary>
        public int SortingOrder
        {
            get => sortingOrder;
            set
            {
                var delta = value - sortingOrder;
                sortingOrder = value;
                GetComponentsInChildren<Renderer>(true).ForEach(it => it.sortingOrder += delta);
            }
        }

        public float TimeScale
        {
            get => timeScale;
            set
            {
                timeScale = value;
                if (animator) animator.TimeScale = value;
                // Scales below 0.01 count as paused for the state sound.
                if (value < 0.01f) SFX.PausePlaying(gameObject, SoundTag); else SFX.UnPausePlaying(gameObject, SoundTag);
                Each<IMiniObjectViewTimeScaled>(hook => hook.SetTimeScale(value, info));
            }
        }

        public Vector3 CenterPosition => Transform.position + (Vector3)(SpriteSize / 2f);

        public Vector2 HudTopPosition =>
            (Vector2)Transform.position + new Vector2(SpriteSize.x / 2f, SpriteSize.y) + (ObjectType ? ObjectType.HudTopOffset.ToRelative() : Vector2.zero);

        private Vector2 SpriteSize => ObjectType && ObjectType.Sprite ? ObjectType.Sprite.rect.size.PixelToRelative() : Vector2.zero;

        public void InjectInfo(StationObjectInfo objectInfo)
        {
            info = objectInfo;
            name = $"Object [{objectInfo.Type.Name}] {objectInfo.Uid}";
            GetComponentsInChildren<InteractiveObject2D>(true).ForEach(it =>
            {
                it.Value = objectInfo;
                it.Title = objectInfo.Type.Title;
            });
        }

        public void ApplyPosition(Vector2 position) => Transform.MoveTo(position);

        public void ApplyLocalPosition(Vector2 localPosition) => Transform.localPosition = Transform.localPosition.WithXY(localPosition);

        public void Render()
        {
            if (!ObjectType) return;
            if (!gfx && !TryGetComponent(out gfx) && GetComponentsInChildren<SpriteRenderer>(true).Length == 0)
            {
                gfx = gameObject.AddComponent<SpriteRenderer>();
            }

            state = ObjectAnimationState.NONE;
            RefreshState();
            if (ObjectType.HiddenAtView && !buildMode)
            {
                GetComponentsInChildren<Renderer>(true).ForEach(it => it.enabled = false);
            }

            GetComponentsInChildren<IMiniObjectView>(true).ForEach(hook => hook.Render(ObjectType));
            if (info != null) Refresh();
        }

        /// <summary>
        /// A destroyed object drops its view without disposing it, so the view goes by itself.
        /// </summary>
        private void Update()
        {
            if (info != null && info.State == StationObjectInfoState.DESTROYED) Dispose();
        }

        public void Tick()
        {
            RefreshState();
            Each<IMiniObjectViewTickable>(hook => hook.Tick(info));
        }

        public void Refresh()
        {
            RefreshState();
            Each<IMiniObjectViewRefreshable>(hook => hook.Refresh(info));
        }

        public void StartSession(GamePersonaVisit visit)
        {
            Each<IMiniObjectViewStartSession>(hook => hook.StartSession(info, visit));
            Refresh();
        }

        public void EndSession(GamePersonaVisit visit)
        {
            Each<IMiniObjectViewEndSession>(hook => hook.EndSession(info, visit));
            Refresh();
        }

        /// <summary>
        /// Where a persona stands for a session: the type's inside pivot of the slot the visit holds
        /// (its place among the session visits, else in the queue).
        /// </summary>
        public Vector2 GetInsidePosition(GamePersonaVisit visit)
        {
            var slot = info == null ? 0 : Math.Max(0, info.SessionVisits.Contains(visit) ? info.SessionVisits.IndexOf(visit) : info.VisitQueue.IndexOf(visit));
            return (Vector2)Transform.position + ObjectType.FetchInsidePivot(slot).ToRelative();
        }

        public void Notify(GameResource resource)
        {
            HUDTextView.Create("ObjectNotify")?.From(resource).ShowAt(HudTopPosition).SlideUp().AutoDestroy();
        }

        public void NotifyAll(GameResources resources)
        {
            if (resources == null || !resources.IsNotEmpty()) return;
            HUDTextView.Create("ObjectNotifyAll")?.FromAll(resources).ShowAt(HudTopPosition).SlideUp().AutoDestroy();
        }

        public void Dispose()
        {
            SFX.StopPlaying(gameObject, SoundTag);
            Destroy(gameObject);
        }

        /// <summary>
        /// The hooks read the object info, so they run only once it is injected.
        /// </summary>
        private void Each<T>(Action<T> action)
        {
            if (info != null) GetComponentsInChildren<T>(true).ForEach(action);
        }

        private ObjectAnimationState FetchState()
        {
            if (info == null || buildMode) return ObjectAnimationState.DEFAULT;
            if (info.IsBroken) return ObjectAnimationState.BROKEN;
            if (info.IsNeedRepairService) return ObjectAnimationState.NEED_REPAIR;
            if (info.IsUsing || ObjectType.ProcessingOnProduction && info.IsProducing()) return ObjectAnimationState.PROCESSING;
            return info.IsAbleToWorking ? ObjectAnimationState.IDLE : ObjectAnimationState.DEFAULT;
        }

        /// <summary>
        /// Runs on a state change only: the sprites or animation of the new state are set and its
        /// sound replaces the last one.
        /// </summary>
        private void RefreshState()
        {
            var newState = FetchState();
            if (!ObjectType || newState == state) return;
            state = newState;
            if (gfx)
            {
                // With back and front frames the even frames are the back ones, drawn here.
                var frames = ObjectType.BackFrontFrameEnabled ? ObjectType.GetBackFrontSprites(state).Key : ObjectType.GetSprites(state);
                if (frames.Length > 1)
                {
                    if (!animator) animator = gfx.gameObject.GetComponentOrCreate<ProcedureSpriteAnimator>();
                    animator.Frames = frames;
                    animator.FrameTime = ObjectType.GetFrameTime(state);
                    animator.TimeScale = timeScale;
                    animator.Play();
                }
                else
                {
                    if (animator) animator.Stop();
                    gfx.sprite = frames.FirstOrDefault();
                }
            }

            SFX.StopPlaying(gameObject, SoundTag);
            var (sound, loop) = state switch
            {
                ObjectAnimationState.PROCESSING => (ObjectType.ProcessingSound, ObjectType.ProcessingSoundLoop),
                ObjectAnimationState.IDLE => (ObjectType.IdleSound, ObjectType.IdleSoundLoop),
                ObjectAnimationState.BROKEN => (ObjectType.BrokenSound, false),
                _ => (null, false)
            };
            if (sound) sound.Play(gameObject, SoundTag, loop);
        }
    }
}

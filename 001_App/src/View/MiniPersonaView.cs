using System;
using App.DataTypes.Generator;
using App.DataTypes.Story.StationObject;
using App.Game;
using App.Game.Visit.Support;
using App.Systems.Components;
using App.View.Space;
using Common.Ext;
using Common.Unity;
using Common.Unity.Ext;
using DG.Tweening;
using UnityEngine;

namespace App.View
{
    /// <summary>
    /// A visitor's small figure on the station map. It walks to points, objects, blocks and other
    /// personas at a speed that follows the universe's time scale, stands at objects for sessions,
    /// talks and shows thoughts. The pivot is at the feet; the figure looks left at a positive x
    /// scale, so the scale (saved with the visit) holds the facing.
    /// </summary>
    public class MiniPersonaView : AbstractComponent
    {
        [SerializeField] private float speed = 1.5f;
        [SerializeField] private float thinkDuration = 2.5f;
        [SerializeField] private Vector2 hudOffset = new Vector2(0f, 24f);
        [SerializeField] private Vector2 nearOffset = new Vector2(10f, 0f);
        [SerializeField] private Transform head;

        private GamePersonaVisit visit;
        private GamePersonaTarget session;
        private GameStationPlaceWhere place = GameStationPlaceWhere.NONE;
        private float thinkLeft;

        private Func<Vector2> walkTarget;
        private float walkDistance;
        private bool walkRun;
        private Action walkDone;
        private Func<bool> walkCondition;
        private GameStationPlaceWhere walkPlace;

        public AlienRaceMiniBody Body { get; set; }

        public AlienRaceMiniHead Head { get; set; }

        public float TimeScale { get; set; } = 1f;

        /// <summary>
        /// The universe's scale while it runs, so later speed changes are followed.
        /// </summary>
        private float CurrentTimeScale => Deps.Universe.GetOrDefault?.TimeScale ?? TimeScale;

        public Vector2 BottomPosition => Transform.position;

        public Vector2 HudPosition => (Vector2)Transform.position + hudOffset.PixelToRelative();

        public void InjectVisit(GamePersonaVisit visit)
        {
            this.visit = visit;
            place = GameStationPlaceWhere.NONE;
            GetComponentsInChildren<InteractiveObject2D>(true).ForEach(it => it.Value = visit);
        }

        public void ClearVisit()
        {
            Idle();
            session = null;
            visit = null;
            thinkLeft = 0f;
            GetComponentsInChildren<InteractiveObject2D>(true).ForEach(it => it.Value = null);
        }

        /// <summary>
        /// Restores a saved visit on the station: position, scale (and with it the facing).
        /// </summary>
        public void Setup(Vector2 position, Vector2? localScale)
        {
            MoveTo(position);
            if (localScale is { } scale) Transform.localScale = new Vector3(scale.x, scale.y, Transform.localScale.z);
            gameObject.SetActive(true);
        }

        public void MoveTo(Vector2 position) => Transform.MoveTo(position);

        /// <summary>
        /// Stops walking; the callbacks of the walk are dropped.
        /// </summary>
        public void Idle()
        {
            walkTarget = null;
            walkDone = null;
            walkCondition = null;
        }

        public void WalkTo(Vector2 position, float distance, bool run, Action onDone, Func<bool> condition) =>
            Walk(() => position, distance, run, onDone, condition, GameStationPlaceWhere.NONE);

        public void WalkTo(MiniObjectView objectView, float distance, Action onDone) =>
            Walk(() => objectView ? objectView.GetInsidePosition(visit) : BottomPosition, distance, false, onDone, null, GameStationPlaceWhere.OBJECT);

        public void WalkTo(SpaceStationBlockView blockView, float distance, Action onDone)
        {
            var position = blockView.FindRandomHallPosition();
            Walk(() => position, distance, false, onDone, null, GameStationPlaceWhere.BLOCK);
        }

        /// <summary>
        /// Follows the other persona while it moves; near, it stops beside it on the side it comes
        /// from instead of on its spot. A destroyed target (like a destroyed object) ends the walk
        /// where the persona is.
        /// </summary>
        public void WalkTo(MiniPersonaView personaView, float distance, Action onDone, bool near = false, Func<bool> condition = null) =>
            Walk(() => !personaView ? BottomPosition : personaView.BottomPosition + (near ? nearOffset.PixelToRelative() * (Transform.position.x < personaView.Transform.position.x ? -1 : 1) : Vector2.zero),
                distance, false, onDone, condition, GameStationPlaceWhere.NONE);

        /// <summary>
        /// At an object the persona stands on its slot (at once when teleport is set, as on load),
        /// faces it and is hidden while the goal puts it inside; the object's hooks start too.
        /// </summary>
        public void StartSession(GamePersonaTarget target, bool teleport = true)
        {
            session = target;
            var objectView = target?.Object?.View;
            if (objectView)
            {
                if (teleport) MoveTo(objectView.GetInsidePosition(visit));
                LookAt(objectView.CenterPosition);
                var kind = target.Goal?.GetInteractKindVariant(visit, target.Object.Type, target.Object.Type);
                SetHidden(kind is StoryStationObject.InteractKindVariant.HIDE or StoryStationObject.InteractKindVariant.INSIDE or StoryStationObject.InteractKindVariant.SEAT_INSIDE);
                place = GameStationPlaceWhere.OBJECT;
                objectView.StartSession(visit);
            }
            else if (target?.Visit?.Result?.MiniView is { } other && other)
            {
                LookAt(other.Transform.position);
            }
        }

        /// <summary>
        /// The persona stays where it stood, so its next walk first steps out of the place.
        /// </summary>
        public void EndSession()
        {
            var objectView = session?.Object?.View;
            if (objectView) objectView.EndSession(visit);
            SetHidden(false);
            session = null;
        }

        /// <summary>
        /// Tells the visit where on the station the figure is: at the object of its session, or
        /// where its last walk ended.
        /// </summary>
        public void RefreshNavigationInWorld()
        {
            if (visit == null) return;
            visit.StationPlaceWhere = visit.Session.Activated && visit.Session.Object != null ? GameStationPlaceWhere.OBJECT : place;
        }

        public void LookAtTogether(MiniPersonaView other)
        {
            LookAt(other.Transform.position);
            other.LookAt(Transform.position);
        }

        public void Talk()
        {
            if (!head) return;
            // A punch still running is finished first, so repeated talks do not shift the head.
            head.DOComplete();
            head.DOPunchPosition(new Vector3(0f, 1f).PixelToRelative(), 0.3f, 4).timeScale = CurrentTimeScale;
        }

        public bool Thinking() => thinkLeft > 0f;

        public void Think(GamePersonaVisitThink think)
        {
            thinkLeft = thinkDuration;
            var hud = HUDTextView.Create("PersonaThink")?.WithText(think.Text).WithIcon(think.Icon);
            if (think.Light) hud = hud?.WithoutBackground();
            hud?.ShowAt(HudPosition).SlideUp().AutoDestroy(thinkDuration);
        }

        private void Walk(Func<Vector2> target, float distance, bool run, Action onDone, Func<bool> condition, GameStationPlaceWhere where)
        {
            walkTarget = target;
            walkDistance = distance;
            walkRun = run;
            walkDone = onDone;
            walkCondition = condition;
            walkPlace = where;
        }

        private void LookAt(Vector3 position)
        {
            var dx = position.x - Transform.position.x;
            if (Mathf.Abs(dx) < 0.001f) return;
            var scale = Transform.localScale;
            Transform.localScale = scale.WithX(Mathf.Abs(scale.x) * (dx > 0 ? -1 : 1));
        }

        private void SetHidden(bool hidden) => GetComponentsInChildren<Renderer>(true).ForEach(it => it.enabled = !hidden);

        private void Update()
        {
            var delta = Time.deltaTime * CurrentTimeScale;
            if (thinkLeft > 0f) thinkLeft -= delta;
            if (walkTarget == null) return;

            // The condition is asked each step; false ends the walk without its callback.
            if (walkCondition != null && !walkCondition())
            {
                Idle();
                return;
            }

            Vector2 position = Transform.position;
            var target = walkTarget();
            LookAt(target);
            var step = speed * (walkRun ? 2f : 1f) * delta;
            if (Vector2.Distance(position, target) - walkDistance > step)
            {
                MoveTo(Vector2.MoveTowards(position, target, step));
                return;
            }

            if (walkDistance <= 0f) MoveTo(target);
            var onDone = walkDone;
            place = walkPlace;
            Idle();
            RefreshNavigationInWorld();
            onDone?.Invoke();
        }
    }
}

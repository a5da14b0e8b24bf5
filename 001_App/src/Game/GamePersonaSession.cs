/*
 * Tracks one persona's timed session with a station object or a visit. Start requires a positive
 * length in minutes, marks the session active, takes the target's object and visit, and sets start
 * and finish times from the universe clock. Finish deactivates it, clears the object and stamps
 * the finish time. Length, elapsed and remaining time are all derived in minutes from those dates.
 * The object, visit and slot setters remember the value being replaced. ToData saves the object
 * and visit by uid.
 */
using System;
using App.DB.Data;
using App.DB.Support;
using App.Game.Visit.Support;
using Common;
using Common.DI;
using Common.UX;

namespace App.Game
{
    public class GamePersonaSession : ILoadableData<GamePersonaSessionData>
    {
        GameSpaceStation.StationObjectInfo _object;
        GamePersonaVisit _visit;
        int _objectSlot;

        public GameSpaceStation.StationObjectInfo Object
        {
            get => _object;
            set
            {
                // Only a non-null value is remembered, so setting A, then null, then B leaves
                // PreviousObject as A rather than null.
                if (_object != null)
                {
                    PreviousObject = _object;
                }

                _object = value;
            }
        }

        public GamePersonaVisit Visit
        {
            get => _visit;
            set
            {
                if (_visit != null)
                {
                    PreviousVisit = _visit;
                }

                _visit = value;
            }
        }

        public GameSpaceStation.StationObjectInfo PreviousObject { get; private set; }
        public GamePersonaVisit PreviousVisit { get; private set; }

        public int ObjectSlot
        {
            get => _objectSlot;
            set
            {
                // _objectSlot starts at 0, so the first assignment records 0 as the previous slot;
                // negative slots are never recorded.
                if (_objectSlot >= 0)
                {
                    PreviousObjectSlot = _objectSlot;
                }

                _objectSlot = value;
            }
        }

        public int PreviousObjectSlot { get; private set; }

        public bool Activated { get; set; }
        public GameDate FinishedAt { get; set; }
        public GameDate StartedAt { get; set; }

        public GamePersonaSessionData ToData()
        {
            return new GamePersonaSessionData
                   {
                       Activated = Activated,
                       ObjectUid = Object?.Uid,
                       VisitUid = Visit?.Uid,
                       ObjectSlot = ObjectSlot,
                       FinishedAt = FinishedAt,
                       StartedAt = StartedAt
                   };
        }

        /// <summary>
        /// A sleeping session is an active one whose object type's session spec resets needs.
        /// </summary>
        public bool IsSessionForSleeping => Activated && Object != null && Object.Type.SessionSpec.ResetNeedEffect;
        /// <summary>
        /// Compares with GameDate.Now rather than the injected universe clock that the two
        /// properties below use.
        /// </summary>
        public bool IsSessionExpired => Activated && FinishedAt.IsBefore(GameDate.Now);

        /// <summary>
        /// Started at 10:00 and finishing at 10:45 gives 45; an inactive session gives 0.
        /// </summary>
        public int SessionTimeLength => Activated ? FinishedAt.DiffInMinutes(StartedAt) : 0;

        /// <summary>
        /// Gives 0 when the session is inactive or no universe is registered; the remaining-time
        /// property below follows the same rule.
        /// </summary>
        public int SessionTimeElapsed => Activated && Dependency.TryGet<GameUniverse>(out var universe) ? universe.Now.DiffInMinutes(StartedAt) : 0;

        public int SessionTimeLeft => Activated && Dependency.TryGet<GameUniverse>(out var universe) ? FinishedAt.DiffInMinutes(universe.Now) : 0;

        public string Title
        {
            get
            {
                // The object's title takes priority; the visit's icon and name are used only when
                // there is no object.
                if (Object != null)
                {
                    return Object.GetInspectedTitle();
                }

                if (Visit != null)
                {
                    return RichTexts.Icon(Visit.Race.Icon) + " " + Visit.FullName;
                }

                return null;
            }
        }

        public void Start(int sessionTimeLength, GamePersonaTarget target)
        {
            // Zero or negative lengths throw before any state changes.
            if (sessionTimeLength <= 0)
            {
                throw new ArgumentException($"sessionTimeLength({sessionTimeLength}) <= 0");
            }

            Activated = true;

            // A null target clears both, and the setters move the old values into the Previous
            // properties.
            Object = target?.Object;
            Visit = target?.Visit;

            // Without a universe the session is marked active but keeps its old start and finish
            // dates.
            if (Dependency.TryGet<GameUniverse>(out var universe))
            {
                StartedAt = universe.Now;
                FinishedAt = universe.Now.AddTime(0, sessionTimeLength);
            }
        }

        public void AddSessionTimeLength(int minutes)
        {
            // Extends the finish time whether or not the session is active.
            FinishedAt = FinishedAt.AddTime(0, minutes);
        }

        public void Finish()
        {
            Activated = false;
            // Only the object is cleared; Visit keeps its value.
            Object = null;

            if (Deps.Universe.Exists)
            {
                FinishedAt = Deps.Universe.Get.Now;
            }
        }
    }
}

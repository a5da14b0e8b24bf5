/*
 * Plays short spaceship animations for flights arriving at and leaving the station's root block.
 * Update scans the flight board every frame. It puts a flushing lock on arriving flights close to
 * landing so they wait for their animation, and it starts a show only when at least 3 seconds of
 * game-scaled time have passed and no fly-in is running. Because every show resets that timer,
 * each frame starts at most one show. Sets of shown flight Uids, cleared on "NewDay", stop the
 * same movement from being shown twice. A fly-in may also point a follow camera at the ship and
 * open an info pane, at most once every 30 real seconds after the first time.
 */
using System.Collections.Generic;
using App.DB;
using App.DB.Data;
using App.Game.Flight;
using App.View;
using App.View.FlightBoard;
using App.View.Space;
using Common;
using Common.Audio;
using Common.Ext;
using Common.Unity.Ext;
using UnityEngine;

namespace App.Game
{
    public class GameFlightController : MonoBehaviour
    {
        [SerializeField]
        private MiniSpaceshipView spaceshipPrefab;

        [SerializeField]
        private Camera spaceFlightCamera;
            
        [SerializeField]
        private Transform spaceFlightCameraPane;

        [SerializeField]
        private SFX landSound;
        
        /// <summary>
        /// Entries are cleared on each new day, and also when the opposite animation finishes, so a
        /// flight that leaves and later returns can be shown again.
        /// </summary>
        private readonly ISet<string> alreadyShownFlyIn = new HashSet<string>();
        private readonly ISet<string> alreadyShownFlyOut = new HashSet<string>();

        /// <summary>
        /// Grows by deltaTime times the universe TimeScale, so it stands still while TimeScale is 0
        /// or there is no universe. It is reset to 0 whenever a show starts.
        /// </summary>
        private float flightInOutTimeElapsed = 0f;
        /// <summary>
        /// True from the start of a fly-in until its landing callback; while it is set, neither
        /// loop starts a new show.
        /// </summary>
        private bool busy;

        /// <summary>
        /// Counts unscaled time since the info pane last opened.
        /// </summary>
        private float timeLeftAfterShownCameraPane = 0f;

        private void OnDestroy()
        {
            // Unregisters the handler that Awake registers.
            GameUniverse.Triggers.Off("NewDay", new SimpleTrigger(this.NewDay));
        }

        private void Awake()
        {
            if (this.spaceFlightCameraPane != null)
            {
                // The pane starts hidden and is opened only during a fly-in.
                this.spaceFlightCameraPane.gameObject.SetActive(false);
            }

            GameUniverse.Triggers.On("NewDay", new SimpleTrigger(this.NewDay));
        }

        private void NewDay()
        {
            this.alreadyShownFlyIn.Clear();
            this.alreadyShownFlyOut.Clear();
        }

        /// <summary>
        /// Lets the first fly-in open the pane before any 30-second gap has passed.
        /// </summary>
        private bool neverShownCameraPane = true;
        
        private void Update()
        {
            // there may be no universe
            var orDefault = Deps.Universe.GetOrDefault;
            var timeScale = orDefault?.TimeScale ?? 0f;

            this.flightInOutTimeElapsed += Time.deltaTime * timeScale;
            
            var gameFlightBoard = Deps.Universe.GetOrDefault?.FlightBoard;
            this.timeLeftAfterShownCameraPane += Time.deltaTime;

            gameFlightBoard?.AllFlights?.ForEach((flight) =>
            {
                // A flight that landed while it waited keeps its lock, and its state ARRIVED, until it is shown.
                if (flight.State != GameFlightState.FLYING && (flight.State != GameFlightState.ARRIVED || !flight.IsFlushingLocked()))
                {
                    return;
                }
                
                // Only flights with at most 10 left of FlightTime qualify. For example, FlightTime
                // 100 and FlyingTime 92 leave 8 and pass, while 85 leaves 15 and is skipped.
                if (flight.FlightTime - flight.FlyingTime > 10)
                {
                    return;
                }

                // The lock is taken before the spacing and busy checks, so a flight inside the
                // window is held even while it waits its turn.
                if (this.alreadyShownFlyIn.Contains(flight.Uid) == false)
                {
                    flight.LockFlushing("ShowArriving");
                }

                if (this.flightInOutTimeElapsed < 3f || this.busy)
                {
                    return;
                }

                // Add returns false for a Uid already shown, so each flight gets at most one
                // fly-in per day.
                if (this.alreadyShownFlyIn.Add(flight.Uid))
                {
                    this.ShowArriving(flight);
                }
            });

            gameFlightBoard?.AllFlights?.ForEach((flight) =>
            {
                if (flight.State != GameFlightState.DEPARTING)
                {
                    return;
                }
                
                // The fly-out starts only once DepartingTime reaches 20.
                if (flight.DepartingTime < 20)
                {
                    return;
                }

                if (this.flightInOutTimeElapsed < 3f || this.busy)
                {
                    return;
                }

                if (this.alreadyShownFlyOut.Add(flight.Uid))
                {
                    this.ShowDeparting(flight);
                }
            });
        }

        private void ShowArriving(GameFlight flight)
        {
            // Resetting the timer here also stops the departing loop from starting a show in the
            // same frame.
            this.flightInOutTimeElapsed = 0f;
            this.alreadyShownFlyIn.Add(flight.Uid);

            // Without a prefab or a root block view, the animation is skipped. The Uid stays
            // marked as shown and the lock is released so the flight is not held.
            if (this.spaceshipPrefab == null)
            {
                flight.UnlockFlushing("ShowArriving");
                return;
            }

            var blockView = Deps.SpaceStation?.GetOrDefault?.RootBlock?.View;

            if (!blockView)
            {
                flight.UnlockFlushing("ShowArriving");
                return;
            }

            var shipView = Instantiate(this.spaceshipPrefab);

            // The seed comes from the Uid's hash, and zero is replaced by 1 below, so the seed is
            // never 0. Speed varies by up to 15% either way.
            shipView.Seed = (uint)flight.Uid.GetHashCode();
            shipView.Speed *= GameRandom.Default.Range(0.85f, 1.15f);

            if (shipView.Seed == 0)
            {
                shipView.Seed = 1;
            }

            if (this.spaceFlightCameraPane != null)
            {
                this.spaceFlightCameraPane.gameObject.SetActive(false);
            }

            // The first callback below aims the space camera at the ship and schedules the info
            // pane; the second runs the landing cleanup that undoes this lock and the busy flag.
            flight.LockFlushing("ShowArriving");
            this.busy = true;

            shipView.FlyIn(blockView, (from, to) =>
            {
                if (this.spaceFlightCamera == null)
                {
                    return;
                }

                if (flight.Silent)
                {
                    return;
                }

                // Camera and pane are skipped when the pane opened less than 30 seconds ago,
                // except before it has ever been shown.
                if (this.timeLeftAfterShownCameraPane < 30f && this.neverShownCameraPane == false)
                {
                    return;
                }

                // goingLeft is true when the ship starts to the right of the block. The camera
                // then leads by a third of the ship's width in its direction of travel; for
                // example, width 3 going left gives an x offset of -1.
                var goingLeft = from.x > blockView.Transform.position.x;

                // Moves the camera's x and y onto the block and keeps its z.
                this.spaceFlightCamera.transform.position = this.spaceFlightCamera.transform.position.WithXY(blockView.Transform.position);

                var cameraFollowTo = this.spaceFlightCamera
                    .gameObject
                    .GetComponentOrCreate<CameraFollowTo>();

                cameraFollowTo.Target = shipView.Transform;

                if (shipView.TryGetComponent<Collider2D>(out var shipCollider))
                {
                    cameraFollowTo.Offset = new Vector3(
                        (goingLeft ? -1 : 1) * shipCollider.bounds.size.x * 0.33f,
                        0,
                        0
                    );
                }

                GM.AfterSeconds(1.25f, () =>
                {
                    // From here on, fly-ins respect the 30-second gap.
                    this.neverShownCameraPane = false;
                    
                    if (this.spaceFlightCameraPane == null)
                    {
                        return;
                    }

                    if (this.spaceFlightCameraPane.TryGetComponent<FlightInfoView>(out var infoView))
                    {
                        infoView.Flight = flight;
                    }

                    this.spaceFlightCameraPane.gameObject.SetActive(true);
                    // Restarts the 30-second count.
                    this.timeLeftAfterShownCameraPane = 0f;
                });
            }, (from, to) =>
            {
                if (this.landSound)
                {
                    this.landSound.Play(new DmPlayRequest()
                    {
                        Context = blockView.gameObject,
                        ContextTag = "land",
                        Effect3dLevel = 0.75f,
                        Effect3d = true,
                    });
                }

                if (this.spaceFlightCamera != null)
                {
                    var cameraFollowTo = this.spaceFlightCamera
                        .gameObject
                        .GetComponentOrCreate<CameraFollowTo>();

                    // The target is cleared only if it still follows this ship, so a newer target
                    // is left alone.
                    if (cameraFollowTo.Target == shipView.Transform)
                    {
                        cameraFollowTo.Target = null;
                    }
                }

                // Releases the lock taken in Update and before FlyIn.
                flight.UnlockFlushing("ShowArriving");

                Destroy(shipView.gameObject);

                if (this.spaceFlightCameraPane != null)
                {
                    this.spaceFlightCameraPane.gameObject.SetActive(false);
                }

                // Lets this flight's next departure be shown even on the same day.
                this.alreadyShownFlyOut.Remove(flight.Uid);
                // Cleared last, so new shows can start only after cleanup.
                this.busy = false;
            });
        }

        private void ShowDeparting(GameFlight flight)
        {
            this.flightInOutTimeElapsed = 0f;
            // Departures neither set busy nor take a flushing lock; they hold back other shows
            // only through the 3-second spacing.
            this.alreadyShownFlyOut.Add(flight.Uid);

            if (this.spaceshipPrefab == null)
            {
                return;
            }

            var blockView = Deps.SpaceStation?.GetOrDefault?.RootBlock?.View;

            if (!blockView)
            {
                return;
            }

            var shipView = Instantiate(this.spaceshipPrefab);

            shipView.Seed = (uint)flight.Uid.GetHashCode();

            if (shipView.Seed == 0)
            {
                shipView.Seed = 1;
            }

            // Departing ships get no FlySound, unlike arrivals.
            shipView.FlySound = null;
            shipView.FlyOut(blockView, (from, to) =>
            {
            }, (from, to) =>
            {
                // Lets this flight's next arrival be shown even on the same day.
                this.alreadyShownFlyIn.Remove(flight.Uid);

                Destroy(shipView.gameObject);
            });
        }
    }
}

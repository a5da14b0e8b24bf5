/*
 * Base for screens that change the game universe's pace while they are shown. OnNavigate runs
 * Initialize and, once a GameUniverse exists, PauseUniverse locks the next day and pauses it, sets
 * a custom speed or sets minimum speed, depending on which overridden flag is set. OnLeave later
 * calls UnpauseUniverse, which undoes this using the restore action and time scale index saved at
 * pause time, so the two must run in that order. LateUpdate calls ToExit when the cancel input is
 * pressed, unless the screen opts out or hot keys are locked.
 */
using App.Game;
using Common.DI;
using Common.Unity;
using Common.Input;
using Common.Unity.Ext;

namespace App.Systems
{
    public abstract class AbstractGameScreenController : AbstractComponent
    {
        private float universeTimeScale;
        private readonly Inject<GameUniverse> universe;
        
        /// <summary>
        /// Restore callback returned by PauseAndUnpauseAction; UnpauseUniverse invokes it once and
        /// then clears it.
        /// </summary>
        private System.Action unpausedAction;

        protected abstract void ToExit();
        
        /// <summary>
        /// The three pace flags are checked in a fixed precedence: custom speed first, then paused,
        /// then normal speed.
        /// </summary>
        public virtual bool UniversePaused => false;

        public virtual bool UniverseNormalSpeed => false;

        public virtual bool NextDayLocked => false;

        public virtual float? UniverseCustomSpeed => null;

        public virtual bool ExitOnCancelHotKey => true;

        /// <summary>
        /// The screen is shown: the universe takes the pace this screen asks for.
        /// </summary>
        public virtual void OnNavigate(NavigatorScreen previous)
        {
            Initialize();
            universe.OnExists(PauseUniverse);
        }

        /// <summary>
        /// The screen is left: the universe gets back the pace it had.
        /// </summary>
        public virtual void OnLeave(NavigatorScreen next)
        {
            universe.OnExists(UnpauseUniverse);
        }

        public virtual void OnBeforeLeave(NavigatorScreen next)
        {
            Initialize();
        }

        private void LateUpdate()
        {
            if (ExitOnCancelHotKey && !GameController.IsLockedHotKeys)
            {
                if (UniInput.IsCancelDown())
                {
                    ToExit();
                }                
            }
        }

        public virtual void OnAfterLeave(NavigatorScreen previous)
        {
        }
        
        /// <summary>
        /// -1 means no index was recorded, and then UnpauseUniverse leaves TimeScaleIndex
        /// unchanged.
        /// </summary>
        private int universeTimeScaleIndex = -1;
        
        private void UnpauseUniverse(GameUniverse instance)
        {            
            if (NextDayLocked)
            {
                // Uses the same "Screen" key as LockNextDayBy in PauseUniverse so the lock taken
                // on navigate is the one released.
                instance.UnlockNextDayBy("Screen");
            }

            // The branches use the same precedence as PauseUniverse, so the branch that stored a
            // restore action is the one that runs it.
            if (UniverseCustomSpeed.HasValue)
            {
                unpausedAction?.Invoke();
                unpausedAction = null;
            } else if (UniversePaused)
            {
                unpausedAction?.Invoke();
                unpausedAction = null;
            } else if (UniverseNormalSpeed)
            {
                if (universeTimeScaleIndex > -1)
                {
                    instance.TimeScaleIndex = universeTimeScaleIndex;
                }                
            }           
        }

        private void PauseUniverse(GameUniverse instance)
        {
            if (NextDayLocked)
            {
                instance.LockNextDayBy("Screen");
            }
            
            // Captured before this screen changes the pace, so the normal-speed branch of
            // UnpauseUniverse can restore it.
            universeTimeScaleIndex = instance.FindLastVersionPausedTimeScaleIndex();
            universeTimeScale = instance.FindLastVersionPausedTimeScale();
                        
            if (UniverseCustomSpeed.HasValue)
            {
                unpausedAction = instance.PauseAndUnpauseAction("AbstractGameScreenController", UniverseCustomSpeed.Value);
            } else if (UniversePaused)
            {
                // Custom speed uses a fixed key while pausing keys by the concrete screen type
                // name.
                unpausedAction = instance.PauseAndUnpauseAction(GetType().FullName, 0f);
            } else if (UniverseNormalSpeed)
            {
                instance.SetMinSpeed();       
            }
        }
    }
}

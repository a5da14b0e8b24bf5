/*
 * Drives the Animator on the same object. It can hold the Animator disabled and start it after a
 * delay, then keep restarting it at random intervals. It can also save the current state and
 * parameters on disable and restore them on enable. Timed steps go through MonoBehaviour.Invoke
 * with method names, so renaming Play or Replay means changing those strings too. The other public
 * methods pass straight through to the Animator.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Common.GFX
{

    public class AnimatorHelper : MonoBehaviour
    {

        [SerializeField]
        private bool saveStateOnDisable;

        /// <summary>
        /// A delay of 0.01 seconds or less counts as none, and the Animator runs from the start.
        /// </summary>
        [SerializeField]
        private float delayPlay;

        [Space]
        [SerializeField]
        private bool randomReplay;

        /// <summary>
        /// Seconds as min (x) and max (y); with (3, 8), each restart comes 3 to 8 seconds after the
        /// previous one.
        /// </summary>
        [SerializeField]
        private Vector2 randomReplayInterval = new Vector2(3, 8);

        /// <summary>
        /// Keyed by parameter name and overwritten on each disable. Only float, int and bool values
        /// are stored, so triggers are not restored.
        /// </summary>
        private Dictionary<string, object> savedParameters = new Dictionary<string, object>();
        private AnimatorStateInfo savedStateInfo;
        private bool wasPlaying;

        void Awake()
        {
            if (delayPlay > 0.01f)
            {
                // Kept off until Play runs from the timer set in Start.
                GetComponent<Animator>().enabled = false;
            }
        }

        void Start()
        {
            if (delayPlay > 0.01f)
            {
                Invoke("Play", delayPlay);

                // Random replay is scheduled only together with a delayed start, so without
                // delayPlay this flag has no effect.
                if (randomReplay)
                {
                    Invoke("Replay", Random.Range(randomReplayInterval.x, randomReplayInterval.y));
                }
            }
        }

        void OnDisable()
        {
            if (saveStateOnDisable)
            {
                var animator = GetComponent<Animator>();

                // Remembered so that OnEnable replays a state only if the Animator was running.
                wasPlaying = animator.enabled;
                // During a transition the destination state is saved, so on re-enable the Animator
                // resumes there and not in the state it was leaving.
                if (animator.IsInTransition(0))
                {
                    savedStateInfo = animator.GetNextAnimatorStateInfo(0);
                }
                else
                {
                    savedStateInfo = animator.GetCurrentAnimatorStateInfo(0);
                }
                foreach (var param in animator.parameters)
                {
                    if (param.type == AnimatorControllerParameterType.Float)
                    {
                        savedParameters[param.name] = animator.GetFloat(param.name);
                    }
                    else if (param.type == AnimatorControllerParameterType.Int)
                    {
                        savedParameters[param.name] = animator.GetInteger(param.name);
                    }
                    else if (param.type == AnimatorControllerParameterType.Bool)
                    {
                        savedParameters[param.name] = animator.GetBool(param.name);
                    }
                }
            }
        }

        void OnEnable()
        {
            if (saveStateOnDisable)
            {
                var animator = GetComponent<Animator>();

                foreach (var e in savedParameters)
                {
                    if (e.Value is float f)
                    {
                        animator.SetFloat(e.Key, f);
                    }
                    else if (e.Value is int i)
                    {
                        animator.SetInteger(e.Key, i);
                    }
                    else if (e.Value is bool b)
                    {
                        animator.SetBool(e.Key, b);
                    }
                }
                if (wasPlaying)
                {
                    // Layer -1 lets the Animator find the state by its hash; playback resumes at
                    // the saved normalized time.
                    GetComponent<Animator>().Play(savedStateInfo.fullPathHash, -1, savedStateInfo.normalizedTime);
                }
            }
        }

        public void Play()
        {
            GetComponent<Animator>().enabled = true;
        }

        public void Replay()
        {
            // Switches the Animator off and on, then schedules the next call, so once started it
            // keeps repeating.
            GetComponent<Animator>().enabled = false;
            GetComponent<Animator>().enabled = true;

            Invoke("Replay", Random.Range(randomReplayInterval.x, randomReplayInterval.y));
        }

        public void SetSpeed(float speed = 1)
        {
            GetComponent<Animator>().speed = speed;
        }

        public void Trigger(string trigger)
        {
            GetComponent<Animator>().SetTrigger(trigger);
        }

        public void SetBool(string param, bool value)
        {
            GetComponent<Animator>().SetBool(param, value);
        }

        public void Restart()
        {
            // Rebind resets the Animator to its default state and parameter values.
            GetComponent<Animator>().Rebind();
        }

    }

}

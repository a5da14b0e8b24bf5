/*
 * Keeps a ProcedureSpriteAnimator's TimeScale in step with the universe TimeScale, which is taken
 * as 1 when no universe is available. The observable is polled each Update, and changes smaller
 * than 0.001 are ignored. With pauseOnly, the animator follows only pauses: scale 3 gives 1 but 0
 * gives 0. Without it, 3 gives 3.
 */
namespace App.View
{
    using App.Game;
    using Common.DI;
    using Common.GFX;
    using Common.Unity.Views;
    using UnityEngine;

    [RequireComponent(typeof(ProcedureSpriteAnimator))]
    public class UniverseProcedureSpriteAnimatorEffector : MonoBehaviour
    {
        private ProcedureSpriteAnimator animator;
        private ObservableValue<float> obsUniverseTimeIndex;
        
        [SerializeField]
        private bool pauseOnly;

        public bool PauseOnly { 
            get => pauseOnly;
            set => pauseOnly = value;
        }

        private void Awake()
        {
            animator = GetComponent<ProcedureSpriteAnimator>();
            obsUniverseTimeIndex = ObservableValue<float>.Create(
                () => Deps.Universe.GetOrDefault?.TimeScale ?? 1,
                value =>
                {
                    // Near-zero scales count as a pause and pass through even in pauseOnly mode.
                    if (value < 0.001f)
                    {
                        animator.TimeScale = value;
                    }
                    else
                    {
                        animator.TimeScale = pauseOnly ? 1f : value;
                    }
                },
                comparer: (value, newValue) => System.Math.Abs(value - newValue) < 0.001f);
        }

        private void Update()
        {
            obsUniverseTimeIndex?.Update();
        }
    }
}

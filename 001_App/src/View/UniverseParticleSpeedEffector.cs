/*
 * Keeps every ParticleSystem on this GameObject playing at the universe's TimeScale. Each frame it
 * compares the universe's TimeScaleIndex with the last value applied and writes simulationSpeed
 * only when they differ. While no universe is registered, nothing changes and the check simply
 * repeats next frame.
 */
namespace App.View
{
    using App.Game;
    using Common.DI;
    using UnityEngine;

    [RequireComponent(typeof(ParticleSystem))]
    public class UniverseParticleSpeedEffector : MonoBehaviour
    {
        private ParticleSystem[] _particleSystems;
        /// <summary>
        /// -1 makes the first available universe always apply its speed.
        /// </summary>
        private int universeTimeIndex = -1;

        private void Awake()
        {
            _particleSystems = GetComponents<ParticleSystem>();
        }

        private void Update()
        {
            if (_particleSystems == null || _particleSystems.Length == 0)
                return;
            
            if (Dependency.TryGet(out GameUniverse universe) && universe.TimeScaleIndex != universeTimeIndex)
            {
                universeTimeIndex = universe.TimeScaleIndex;
                foreach (var ps in _particleSystems)
                {
                    // main is a module struct that forwards its setters to the particle system, so
                    // assigning through the copy changes the system.
                    var main = ps.main;
                    main.simulationSpeed = universe.TimeScale;
                }
            }
        }
    }
}

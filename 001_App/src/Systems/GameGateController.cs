/*
 * A per-scene singleton that holds two transforms set in the inspector, a persona spawn point and
 * a target point, and exposes CallNext, Open and Close entry points.
 */
using App;
using Common;
using Common.Unity;
using UnityEngine;

namespace Systems
{
    public class GameGateController : SingletonPerScene<GameGateController>
    {
        [SerializeField] private Transform personaSpawnPoint;
        [SerializeField] private Transform personaTargetPoint;

        public void CallNext()
        {
            
        }

        public void Open()
        {
            
        }

        public void Close()
        {
            
        }
    }
}

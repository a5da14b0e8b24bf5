/*
 * A per-scene singleton whose only state is one serialized table slot field, set in the inspector.
 */
using App.BehaviourX.Table;
using Common;
using Common.Unity;
using UnityEngine;

namespace Systems
{
    public class GameTableSlotsController : SingletonPerScene<GameTableSlotsController>
    {
        [SerializeField] private TableSlot transferSlot;

    }
}

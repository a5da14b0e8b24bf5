/*
 * MonoBehaviour that listens to the global "Tick" trigger for its lifetime and checks the
 * inspector-configured resource level limits against the station's block info, where one resource
 * above its allowed level is enough to restrict.
 */
using System;
using App.BehaviourX;
using App.DataTypes.Story;
using Common;
using Common.DI;
using UnityEngine;

namespace App.Game
{
    [Serializable]
    public class GameVisitTalkControllerRestriction
    {
        public int MaxLevel;
        public StoryResource Resource;
    }

    public partial class GameVisitTalkController : MonoBehaviour
    {
        [SerializeField] private GameVisitTalkControllerRestriction[] restrictions;
        
        private readonly Inject<GameSpaceStation> station;
        private readonly Inject<GameUniverse> universe;

        private void Awake()
        {
            // Subscribing in Awake and unsubscribing in OnDestroy with the same method keeps the
            // global trigger list from calling a destroyed component.
            GameUniverse.Triggers.On("Tick", Tick);
        }

        private void OnDestroy()
        {
            GameUniverse.Triggers.Off("Tick", Tick);
        }

        /// <summary>
        /// Checks every restriction: true when any restriction's resource level index is above
        /// its MaxLevel.
        /// </summary>
        private bool UpdateRestriction(ref State state)
        {
            if (restrictions != null && restrictions.Length > 0)
            {
                foreach (GameVisitTalkControllerRestriction restriction in restrictions)
                {
                    // The check is strict: with MaxLevel 2, level index 2 passes and index 3 trips
                    // the restriction; a null or empty restriction list never restricts.
                    if (state.blockInfo.GetLevel(restriction.Resource).Index > restriction.MaxLevel)
                        return true;
                }
            }

            return false;
        }
        
        private struct State
        {
            public GameSpaceStation.StationBlockInfo blockInfo;
        }
    }
}

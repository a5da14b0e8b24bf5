/*
 * Serializable target of a persona: a station goal, importance, an argument, the block, object and
 * visit it concerns, and completion; NextTarget chains one target to the next.
 */
using System;
using App.Game.Visit.Goal;

namespace App.DB.Data {

    [Serializable]
    public class GamePersonaTargetData {
        public AbstractStationGoal Goal;
        public bool Important;
        public string Argument;
        public string BlockUid;
        public string ObjectUid;
        public string VisitUid;
        public bool Completed;
        public GamePersonaTargetData NextTarget;
    }
}

/*
 * Serializable session of a persona at an object: whether it is activated, the object, visit and
 * slot, and its start and finish dates.
 */
using System;
using App.Game;

namespace App.DB.Data {

    [Serializable]
    public class GamePersonaSessionData {
        public bool Activated;
        public string ObjectUid;
        public string VisitUid;
        public int ObjectSlot;
        public GameDate FinishedAt;
        public GameDate StartedAt;
    }
}

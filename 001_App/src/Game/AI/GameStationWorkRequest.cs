/*
 * Wraps a single target as a work request and holds no other data.
 */
using App.Game.Visit.Support;

namespace App.Game.AI {
    public class GameStationWorkRequest {

        public GamePersonaTarget Target;
        
        public GameStationWorkRequest(GamePersonaTarget target) {
            this.Target = target;
        }

    }
}

/*
 * A world component that ties a world entry to a persona visit.
 */
namespace App.Game.World.Component {
    public class GamePerson : IGameWorldComponent {
        public GamePersonaVisit Visit;
    }
}

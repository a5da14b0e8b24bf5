/*
 * A world component holding a storyteller message's image name and text.
 */
namespace App.Game.World.Component {
    public class GameStorytellerMessage : IGameWorldComponent {
        public string Image;
        public string Text;
    }
}

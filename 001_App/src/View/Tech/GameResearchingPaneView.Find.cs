using App.Game.Tech;

namespace App.View.Tech {
    public partial class GameResearchingPaneView {
        /// <summary>
        /// The tech of the tree being researched now, or null without a universe or research.
        /// </summary>
        private GameTech FindResearchingTech() {
            return universe.Try(out var instance) ? instance.Tech?.FindResearchingTech() : null;
        }
    }
}

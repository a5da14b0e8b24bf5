using App.Game;
using App.Game.World;
using UnityEngine;

namespace App {
  /// <summary>
  /// Runs the launched universe's clock from the scene's frames. The universe is stepped in equal
  /// slices of real time whatever the frame rate: the countdown holds what is left of the current
  /// slice. Its world renders once a frame.
  /// </summary>
  public class GameCycles: MonoBehaviour {
    private const float CYCLE_SECONDS = 1f / 60f;

    private float timeLeft;
    readonly Common.DI.Inject<GameUniverse> gameUniverse;
    readonly Common.DI.Inject<GameWorld> gameWorld;

    private void Update() {
      if (!gameUniverse.Try(out var universe) || !universe.IsLaunched) {
        timeLeft = CYCLE_SECONDS;
        return;
      }

      timeLeft -= Time.deltaTime;
      while (timeLeft <= 0f) {
        universe.Update(CYCLE_SECONDS);
        timeLeft += CYCLE_SECONDS;
      }

      if (gameWorld.Try(out var world)) world.Render();
    }
  }
}

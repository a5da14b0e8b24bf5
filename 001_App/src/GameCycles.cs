using App.Game;
using UnityEngine;

namespace App {
  /// <summary>
  /// Runs the launched universe's clock from the scene's frames. The universe is stepped in equal
  /// slices of real time whatever the frame rate: the countdown holds what is left of the current
  /// slice.
  /// </summary>
  public class GameCycles: MonoBehaviour {
    private const float CYCLE_SECONDS = 1f / 60f;

    private float timeLeft;
    readonly Common.DI.Inject<GameUniverse> gameUniverse;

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
    }
  }
}

using App.Game;
using UnityEngine;

namespace App {
  /// <summary>
  /// Holds only a countdown field and an injected universe reference; it defines no per-frame
  /// behaviour of its own.
  /// </summary>
  public class GameCycles: MonoBehaviour {

    private float timeLeft;
    readonly Common.DI.Inject<GameUniverse> gameUniverse;
  }
}

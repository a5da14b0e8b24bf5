using UnityEngine;
using UnityEngine.SceneManagement;

namespace Common.View.XWindows {
  /// <summary>
  /// Loads a scene in place of the open ones, once the main camera's screen transition has covered
  /// the screen (at once when there is no camera or transition).
  /// </summary>
  public static class SceneLoader {
    public static void Load(string scene) {
      var camera = Camera.main;
      if (camera) {
        // Only the covering half plays: the loaded scene comes with its own camera.
        camera.Transit(() => SceneManager.LoadScene(scene), halfTransition: true);
      } else {
        SceneManager.LoadScene(scene);
      }
    }
  }
}

/*
 * Once started, waits one and a half seconds, then reads the injected protagonist's visit.
 */
using App.Game;
using Common.Unity;
using UnityEngine;

namespace App {
  public class SandboxComponent: AbstractComponent {
    [SerializeField]
    private Transform visitPosition;

    public void Start() {
      GM.AfterSeconds(1.5f, () => {
        var visit = Deps.Protagonist.Get.Visit;
      });
    }
  }
}

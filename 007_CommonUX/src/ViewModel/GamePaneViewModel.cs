/*
 * Holds the observable title, image, closable flag and content object that UIGamePaneView binds to
 * its slots.
 */
using Common.UX.View;
using UnityEngine;

namespace Common.UX.ViewModel {
  public class GamePaneViewModel {
    public readonly ViewTextValue   Title    = new ViewTextValue();
    public readonly ViewSpriteValue Image    = new ViewSpriteValue();
    public readonly ViewValue<bool> Closable = new ViewValue<bool>();
    public readonly ViewValue<GameObject> Content = new ViewValue<GameObject>();
  }
}

/*
 * Runs onMid and then onEnd around the first enabled AbstractScreenTransition found on the camera
 * or its children. If the game is not playing or no enabled transition exists, both callbacks run
 * at once.
 */
using System;
using UnityEngine;

namespace Common.View
{
  public static class CameraExtension {
    public static void Transit(this Camera camera, Action onMid = null, Action onEnd = null, bool noTransition = false, bool halfTransition = false) {
      if (!Application.isPlaying) {
        onMid?.Invoke();
        onEnd?.Invoke();
        return;
      }
      var transition = camera.GetComponentInChildren<AbstractScreenTransition>();
      if (transition != null && transition.enabled)
      {
        // A half transition only plays TransitIn and fires both callbacks together when it ends.
        if (halfTransition)
        {
          transition.TransitIn(() => {
            onMid?.Invoke();
            onEnd?.Invoke();
          }, noTransition);
        } else
        {
          transition.Transit(onMid, onEnd, noTransition);
        }
      } else
      {
        onMid?.Invoke();
        onEnd?.Invoke();
      }
    }
  }
}

/*
 * Lists the color roles a font customizer can pick, including a custom option.
 */
using UnityEngine;

namespace Common.UX {
  public enum FontCustomizerColor {
    CUSTOM,
    PRIMARY,
    SECONDARY,
    BACKGROUND,
    FOREGROUND,
    STROKE
  }
}

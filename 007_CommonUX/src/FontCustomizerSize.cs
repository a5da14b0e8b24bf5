/*
 * Lists the named text sizes a font customizer can choose, plus a custom value.
 */
using UnityEngine;

namespace Common.UX {
  public enum FontCustomizerSize {
    CUSTOM,
    SMALL,
    MEDIUM,
    BIG,
    HUGE,
    NORMAL,
  }
}

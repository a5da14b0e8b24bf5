/*
 * Kinds of UI element a skin can target; UISkinSystem dispatches on BUTTON and LABEL.
 */
using UnityEngine;

namespace Common.UX {
  public enum UISkinElement {
    CUSTOM,
    BUTTON,
    LABEL,
    PANEL,
  }

}

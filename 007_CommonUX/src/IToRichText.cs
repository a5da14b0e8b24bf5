/*
 * Declares conversion to rich text, and a request flag for leaving out the title.
 */
using UnityEngine;

namespace Common.UX {
  public interface IToRichText {
    string ToRichText();
  }

  public struct RichTextRequest {
    public bool WithoutTitle;
  }
}

/*
 * Describes the text, extra text, image and children that TreeView reads for each node.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Common.UX {
  public interface ITreeNodeData {
    string GetNodeText();
    string GetNodeExtraText();
    Sprite GetNodeImage();
    IEnumerable<ITreeNodeData> GetNodeChildren();
  }
}

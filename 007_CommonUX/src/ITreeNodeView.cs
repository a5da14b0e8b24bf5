/*
 * Lets a node's view component receive its data once TreeView has laid the node out.
 */
using UnityEngine;

namespace Common.UX {
  public interface ITreeNodeView {
    void SetTreeNodeData(ITreeNodeData nodeData);
  }
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace Common.UX {
  /// <summary>
  /// One node of the tree TreeView draws, built with its whole subtree from the data. X and Y are
  /// layout units set by TreeNodeHelper: Y is the depth and X the column, 1 per leaf.
  /// </summary>
  public class TreeNode {
    public ITreeNodeData Data { get; }
    public TreeNode Parent { get; }
    public List<TreeNode> Children { get; } = new List<TreeNode>();
    public RectTransform View { get; set; }
    public float X { get; set; }
    public float Y { get; set; }

    public TreeNode(ITreeNodeData data) : this(data, null) {
    }

    private TreeNode(ITreeNodeData data, TreeNode parent) {
      Data = data;
      Parent = parent;
      var children = data.GetNodeChildren();
      if (children == null) return;
      foreach (var child in children) {
        if (child != null) Children.Add(new TreeNode(child, this));
      }
    }

    public bool IsRoot() => Parent == null;

    public bool IsLeaf() => Children.Count == 0;

    /// <summary>
    /// This node first, then each subtree in child order.
    /// </summary>
    public void EachNode(Action<TreeNode> action) {
      action(this);
      foreach (var child in Children) child.EachNode(action);
    }
  }
}

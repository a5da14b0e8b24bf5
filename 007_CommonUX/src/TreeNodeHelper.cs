using UnityEngine;

namespace Common.UX {
  /// <summary>
  /// Lays a tree out in layout units: leaves take one column each from left to right and a parent
  /// sits midway between its first and last child, so subtrees never overlap.
  /// </summary>
  public static class TreeNodeHelper {
    public static void CalculateNodePositions(TreeNode root) {
      var nextLeafX = 0f;
      Place(root, 0, ref nextLeafX);
    }

    /// <summary>
    /// Columns and levels the laid-out tree spans, e.g. (4, 3) for four leaves two levels below the root.
    /// </summary>
    public static Vector2 CalculateSize(TreeNode root) {
      float minX = root.X, maxX = root.X, maxY = root.Y;
      root.EachNode(node => {
        minX = Mathf.Min(minX, node.X);
        maxX = Mathf.Max(maxX, node.X);
        maxY = Mathf.Max(maxY, node.Y);
      });
      return new Vector2(maxX - minX + 1, maxY - root.Y + 1);
    }

    private static void Place(TreeNode node, int depth, ref float nextLeafX) {
      node.Y = depth;
      if (node.IsLeaf()) {
        node.X = nextLeafX++;
        return;
      }

      foreach (var child in node.Children) Place(child, depth + 1, ref nextLeafX);
      node.X = (node.Children[0].X + node.Children[node.Children.Count - 1].X) / 2f;
    }
  }
}

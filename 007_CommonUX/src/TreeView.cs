/*
 * Lays out an ITreeNodeData tree as clones of a node template on a grid, joined by clones of a
 * line template. Draw clears old clones, wraps the data in TreeNode, computes positions, draws
 * each node and resizes its RectTransform to fit. Awake must run first, because it records the
 * node size that every position uses.
 */
using System.Linq;
using Common.Ext;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Common.UX {
  public class TreeView : AbstractComponent {
    [SerializeField] private string defaultNodeText = default;
    [SerializeField] private Sprite defaultNodeImage = default;
    [SerializeField] private bool hiddenRoot = default;
    [SerializeField] private float levelDistance = 8f;

    #region Private Fields
    [Member("Node", Required = true, OnlyFirstLevel = true)]
    private RectTransform nodeTemplate = default;
    [Member("NodeLine", Required = true, OnlyFirstLevel = true)]
    private RectTransform nodeLineTemplate = default;

    private Vector2 _nodeSize;
    private TreeNode _rootNode;
    #endregion

    #region Methods
    protected override void Awake() {
      base.Awake();
      _nodeSize = nodeTemplate.rect.size;
      // Hides the templates so that only their clones show.
      nodeTemplate.gameObject.SetActive(false);
      nodeLineTemplate.gameObject.SetActive(false);
    }

    public void Draw(ITreeNodeData root) {
      // Removes earlier clones but keeps both templates, since every later Draw clones them again.
      transform.Clear(it => it != nodeTemplate && it != nodeLineTemplate);
      _rootNode = new TreeNode(root);
      // Positions are computed over the whole tree before any node is drawn, because GetNodeRect
      // and the sibling bar read each node's X and Y.
      TreeNodeHelper.CalculateNodePositions(_rootNode);
      _rootNode.EachNode(node => {
        // With hiddenRoot the root gets no view, and GetNodeRect shifts every row up one level to
        // close the gap.
        if (hiddenRoot && node.IsRoot()) {
          return;
        }

        DrawNode(node, 0);
      });

      if (TryGetComponent(out RectTransform rect)) {
        var size = TreeNodeHelper.CalculateSize(_rootNode);
        // Tree extent in grid units, times the horizontal step (width plus 10%) and the vertical
        // step (height plus levelDistance), plus padding of three node widths and one or two node
        // heights.
        rect.sizeDelta = size * new Vector2(_nodeSize.x * 1.1f, _nodeSize.y + levelDistance) + new Vector2(_nodeSize.x * 3, hiddenRoot ? _nodeSize.y : _nodeSize.y * 2);
        LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
      }
    }

    private void DrawNode(TreeNode treeNode, float xOffset) {
      var rect = GetNodeRect(treeNode);


      // Reuses a view already attached to this TreeNode, otherwise clones the template under this
      // transform.
      var nodeView = treeNode.View ? treeNode.View : Instantiate(nodeTemplate, transform);
      nodeView.anchoredPosition = new Vector2(rect.x + xOffset, rect.y);
      nodeView.gameObject.name = "Node [" + treeNode.Data.GetNodeText() + "]";

      if (nodeView.TryFindDeepChild("Text", out TMP_Text text)) {
        text.text = treeNode.Data.GetNodeText();
        // Blank text falls back to defaultNodeText, and the label stays hidden if that is blank
        // too.
        if (string.IsNullOrWhiteSpace(text.text)) {
          text.text = defaultNodeText;
        }

        text.gameObject.SetActive(!string.IsNullOrWhiteSpace(text.text));
      }

      if (nodeView.TryFindDeepChild("ExtraText", out TMP_Text extraText)) {
        extraText.text = treeNode.Data.GetNodeExtraText();
        if (string.IsNullOrWhiteSpace(extraText.text)) {
          extraText.text = defaultNodeText;
        }

        extraText.gameObject.SetActive(!string.IsNullOrWhiteSpace(extraText.text));
      }

      if (nodeView.TryFindDeepChild("Image", out Image image)) {
        image.sprite = treeNode.Data.GetNodeImage();
        if (!image.sprite) {
          image.sprite = defaultNodeImage;
        }
        // Hidden when neither the data nor defaultNodeImage supplies a sprite.
        image.gameObject.SetActive(image.sprite);
        image.SetNativeSize();
      }

      nodeView.gameObject.SetActive(true);
      treeNode.View = nodeView;

      // Link up to the parent: half a levelDistance long, pivoted at its top at the node origin.
      // It is skipped under a hidden root, which has no view to reach.
      if (treeNode.Parent != null) {
        if (!hiddenRoot || !treeNode.Parent.IsRoot()) {
          var nodeLine = Instantiate(nodeLineTemplate, nodeView);
          nodeLine.gameObject.SetActive(true);
          nodeLine.pivot = new Vector2(nodeLine.pivot.x, 1f);
          nodeLine.anchoredPosition3D = nodeLine.anchoredPosition3D.WithXY(0, 0);
          nodeLine.sizeDelta = new Vector2(nodeLine.sizeDelta.x, levelDistance / 2);
        }
      }

      // Link down to the children, pivoted at its bottom and placed at the node's height.
      if (!treeNode.IsLeaf()) {
        var nodeLine = Instantiate(nodeLineTemplate, nodeView);
        nodeLine.gameObject.SetActive(true);
        nodeLine.pivot = new Vector2(nodeLine.pivot.x, 0f);
        nodeLine.anchoredPosition3D = nodeLine.anchoredPosition3D.WithXY(0, _nodeSize.y);
        nodeLine.sizeDelta = new Vector2(nodeLine.sizeDelta.x, levelDistance / 2);
      }

      // Horizontal bar across the children. For children at X 1 and 3 with nodes 100 wide, it is
      // (3 − 1) × 110 = 220 wide.
      if (treeNode.Children.Count > 1) {
        var nodeLine = Instantiate(nodeLineTemplate, nodeView);
        nodeLine.gameObject.SetActive(true);
        nodeLine.pivot = new Vector2(.5f, .5f);
        nodeLine.anchoredPosition3D = nodeLine.anchoredPosition3D.WithXY(0, _nodeSize.y + levelDistance / 2);
        nodeLine.sizeDelta = new Vector2((treeNode.Children.Last().X - treeNode.Children.First().X) * _nodeSize.x * 1.1f, nodeLine.sizeDelta.y);
      }


      if (nodeView.TryGetComponent(out ITreeNodeView icon)) {
        icon.SetTreeNodeData(treeNode.Data);
      }
    }

    private Rect GetNodeRect(TreeNode node) {
      // Example: nodes 100×40, levelDistance 8, X 2, Y 1 gives (220, 72), or (220, 24) with
      // hiddenRoot.
      return new Rect(new Vector2(node.X * (_nodeSize.x * 1.1f), (node.Y + .5f + (hiddenRoot ? -1 : 0)) * (_nodeSize.y + levelDistance)), _nodeSize);
    }
    #endregion
  }
}

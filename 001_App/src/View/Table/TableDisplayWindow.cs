/*
 * Shows a table item's display as a draggable, stacked window whose frame grows to fit a copy of
 * the item's content. Awake registers the window in a shared static list and records how far the
 * right-edge decorations sit from the frame edges. SetContent clones the content, resizes the
 * frame, title, collider and decorations around it, and adds touch selection and drag. Position in
 * the shared list is the stacking order: SendToFront and SendToBack reorder it and renumber every
 * window, and UpdateZIndex turns each window's index into depth and sorting orders.
 */
using System;
using System.Collections.Generic;
using App.BehaviourX;
using App.BehaviourX.Table;
using Common.Audio;
using Common.Ext;
using Common.Types;
using Common.Unity.Ext;
using DG.Tweening;
using Lean.Touch;
using TMPro;
using UnityEngine;


namespace App.View.Table {
	public class TableDisplayWindow : MonoBehaviour {
		public System.Action OnClose;
		[SerializeField] Transform titlePanel;
		[SerializeField] SpriteRenderer bodyCore;
		[SerializeField] SpriteRenderer bodyFill;
		[SerializeField] Transform content;
		[SerializeField] Vector2 borderSize;
		[SerializeField] Vector2 contentPadding;
		[SerializeField] Transform[] topRightTransforms;
		[SerializeField] Transform[] bottomRightTransforms;
		[SerializeField, Range(0f, 2f)] float titleSizeFactor = 0.5f;
		GameObject bodyContent;
		Vector2 bodyCoreMinSize;
		Vector2 bodyFillMinSize;
		Vector2 fullSize;
		Vector2[] topRightTransformOffsets, bottomRightTransformOffsets;

		/// <summary>
		/// Shared by all windows; a window's index here equals its zIndex after any SendToFront or
		/// SendToBack, with the last entry drawn on top.
		/// </summary>
		static readonly IList<TableDisplayWindow> windows = new List<TableDisplayWindow>();
		int zIndex;

		public Vector2 FullSize => fullSize;

		/// <summary>
		/// Runs at subsystem registration, so the static list starts empty on each play session
		/// even when the editor keeps static state between sessions.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
		static void ReloadDomain()
		{
			windows.Clear();
		}

		void Awake()
		{
			zIndex = windows.Count;
			windows.Add(this);
			bodyCoreMinSize = bodyCore.size;
			bodyFillMinSize = bodyFill.size;
			// Keeps only how much larger the fill sprite is than the core sprite, so the fill can
			// later be sized as content size plus this margin.
			bodyFillMinSize -= bodyCoreMinSize;
			bodyCoreMinSize.x = 0f;
			
			topRightTransformOffsets = new Vector2[topRightTransforms.Length];
			for (int i = 0; i < topRightTransforms.Length; i++) {
				// Stores the distance from the frame's right edge in x and the raw y, so
				// SetContent can keep the same gap from the right edge at any width.
				topRightTransformOffsets[i] = new Vector2(bodyCore.size.x - topRightTransforms[i].position.x, topRightTransforms[i].position.y);
			}
			bottomRightTransformOffsets = new Vector2[bottomRightTransforms.Length];
			for (int i = 0; i < bottomRightTransforms.Length; i++) {
				// Stores y so that SetContent can restore the same gap from the bottom edge: with
				// a core of 4x3 and a transform at (3.5, -2.5), the offset is (0.5, -0.5), and a
				// 6x5 frame later places it at (5.5, -4.5).
				bottomRightTransformOffsets[i] = new Vector2(bodyCore.size.x - bottomRightTransforms[i].position.x, -(bodyCore.size.y - Mathf.Abs(bottomRightTransforms[i].position.y)));
			}
		}

		void OnDestroy()
		{
			windows.Remove(this);
		}

		public void AnimateIn(Vector2 position, System.Action onEnd = null)
		{
			Vector2 pos = position - new Vector2(0f, 15f);
			transform.position = pos;
			// SetSpeedBased treats 30 as units per second, so the 15-unit rise takes 0.5 s; the
			// depth is refreshed only once the window has landed.
			transform.DOMoveY(position.y, 30f).SetSpeedBased().SetEase(Ease.OutBack).OnComplete(() => {
				UpdateZIndex();
				onEnd?.Invoke();
			});
		}

		public void AnimateOut(System.Action onEnd = null)
		{
			Vector2 pos = transform.position - new Vector3(0f, 15f);
			transform.DOMoveY(pos.y, 30f).SetSpeedBased().SetEase(Ease.InBack).OnComplete(() => {
				onEnd?.Invoke();
			});
		}

		public void SendToBack()
		{
			if (zIndex > 0) {
				windows.Remove(this);
				windows.Insert(0, this);
				// Renumbering every window keeps indices contiguous: with [A, B, C], sending C
				// back gives [C, A, B] with indices 0, 1, 2.
				for (int i = 0; i < windows.Count; i++) {
					windows[i].zIndex = i;
					windows[i].UpdateZIndex();
				}
			}
		}

		public void SendToFront()
		{
			if (zIndex < windows.Count - 1) {
				windows.Remove(this);
				windows.Add(this);
				for (int i = 0; i < windows.Count; i++) {
					windows[i].zIndex = i;
					windows[i].UpdateZIndex();
				}
			}
		}

		public void SetTitle(string text)
		{
			if (titlePanel) {
				titlePanel.GetComponentInChildren<TextMeshProUGUI>().text = text;
			}
		}

		public void SetContent(GameObject innerContent)
		{
			var innerSize = Vector2.zero;
			// Content size comes from the first Canvas found: its BoxCollider2D size if present,
			// else its rect size converted from pixels; without a Canvas the size stays zero and
			// the frame covers only borders and padding.
			var firstCanvas = innerContent.GetComponentInChildren<Canvas>();
			if (firstCanvas &&
				firstCanvas.TryGetComponent(out RectTransform firstCanvasRectTransform)) {
				innerSize = firstCanvas.TryGetComponent(out BoxCollider2D firstCanvasCollider2D) ?
					firstCanvasCollider2D.size : firstCanvasRectTransform.rect.size.PixelToRelative();
			}
			bodyContent = Instantiate(innerContent, (content.position + new Vector3(contentPadding.x / 2f, -contentPadding.y / 2f, 0f)).SnapToPixel(), Quaternion.identity, content);
			bodyContent.SetActive(true);
			// The window grows right and down from its origin, which is why the collider offset
			// below is (width/2, -height/2) and the bottom-right items use -fullSize.y.
			fullSize = bodyCore.size = (innerSize + (Vector2)content.localPosition + borderSize + contentPadding).SnapToPixel();
			bodyFill.size = (bodyFillMinSize + innerSize + (Vector2)content.localPosition + borderSize + contentPadding).SnapToPixel();
			if (titlePanel.TryGetComponent(out SpriteRenderer titlePanelSpriteRenderer)) {
				titlePanelSpriteRenderer.size = new Vector2(fullSize.x * titleSizeFactor, titlePanelSpriteRenderer.size.y).SnapToPixel();
			}
			var titlePanelCanvas = titlePanel.GetComponentInChildren<Canvas>();
			if (titlePanelCanvas != null) {
				var trCanvas = titlePanelCanvas.GetComponent<RectTransform>();
				// The title canvas is sized in pixels, so its width in units is multiplied by
				// PixelPerUnit; the next line shifts its centre by half that width so its left
				// edge lines up with the title panel.
				trCanvas.sizeDelta = new Vector2(fullSize.x * titleSizeFactor * Common.Unity.Ext.VectorExtension.PixelPerUnit, trCanvas.sizeDelta.y).SnapToPixel();
				trCanvas.position = new Vector3(titlePanel.position.x + trCanvas.sizeDelta.x / 2f / Common.Unity.Ext.VectorExtension.PixelPerUnit, trCanvas.position.y, trCanvas.position.z);
			}
			for (int i = 0; i < topRightTransforms.Length; i++) {
				topRightTransforms[i].position = new Vector3(fullSize.x - topRightTransformOffsets[i].x, topRightTransformOffsets[i].y).SnapToPixel();
			}
			for (int i = 0; i < bottomRightTransforms.Length; i++) {
				bottomRightTransforms[i].position = new Vector2(fullSize.x - bottomRightTransformOffsets[i].x, -fullSize.y - bottomRightTransformOffsets[i].y).SnapToPixel();
			}
			var collider2D = gameObject.GetComponentOrCreate<BoxCollider2D>();
			collider2D.size = fullSize;
			collider2D.offset = new Vector2(fullSize.x / 2f, -fullSize.y / 2f);
			collider2D.isTrigger = true;
			var selectable = gameObject.AddComponent<LeanSelectable>();
			selectable.DeselectOnUp = true;
			// Touching a window raises it above the others, and dragging only works while this
			// selectable is selected.
			selectable.OnSelect.AddListener((finger) => { SendToFront(); });
			var drag = gameObject.AddComponent<LeanDragTranslate>();
			drag.Use.RequiredSelectable = selectable;
		}

		public void Show(TableItem tableItem)
		{
			SetContent(tableItem.ChipDisplay);
			// The item Id serves as a fallback title, replaced whenever the document supplies a
			// non-empty window title.
			SetTitle(tableItem.Id);
			if (tableItem.Document && !string.IsNullOrEmpty(tableItem.Document.WindowTitle)) {
				SetTitle(tableItem.Document.WindowTitle);
			}
			if (tableItem.TryGetComponent(out DocumentRenderer mainRenderer)) {
				var renderer = bodyContent.AddComponent<DocumentRenderer>();
				renderer.StoryDocument = mainRenderer.StoryDocument;
				renderer.Apply(mainRenderer);
			}
			// Applied after the content is cloned so the new children also receive this window's
			// depth and sorting orders.
			UpdateZIndex();
		}

		public void UpdateZIndex()
		{
			// Each step in zIndex moves the window 0.1 deeper and 50 sorting orders higher: zIndex
			// 2 gives z 50.2 and base order 1100.
			float basePosZ = zIndex / 10f + 50f;
			int zOrder = zIndex * 50 + 1000;
			string sortingLayerName = "Cabin.UI";
			int k = 0;
			foreach (var collider2D in GetComponentsInChildren<Collider2D>()) {
				// Colliders get a further 0.001 per child so that none share the same depth.
				collider2D.transform.position = collider2D.transform.position.WithZ(basePosZ + k * 0.001f);
				k++;
			}
			transform.position = transform.position.WithZ(basePosZ);
			k = 0;
			foreach (var sr in GetComponentsInChildren<SpriteRenderer>()) {
				sr.sortingLayerName = sortingLayerName;
				sr.sortingOrder = zOrder + k;
				k++;
			}
			foreach (var canvas in GetComponentsInChildren<Canvas>()) {
				canvas.sortingLayerName = sortingLayerName;
				// Window canvases are placed one order above the last sprite numbered in the loop
				// above, so text draws over the frame sprites.
				canvas.sortingOrder = zOrder + k + 1;
			}
			if (bodyContent) {
				// Overrides the orders given above for the cloned content: its sprites go to
				// base+2 and its canvases to base+3.
				bodyContent.GetComponentsInChildren<Canvas>().ForEach((canvas) =>
				{
					canvas.sortingLayerName = sortingLayerName;
					canvas.sortingOrder = zOrder + 3;
					canvas.enabled = true;	// Hack: Canvas is sometimes off
				});
				bodyContent.GetComponentsInChildren<SpriteRenderer>().ForEach((spr) =>
				{
					spr.sortingLayerName = sortingLayerName;
					spr.sortingOrder = zOrder + 2;
					spr.enabled = true;
				});
				bodyContent.GetComponentsInChildren<SpriteMask>().ForEach((mask) =>
				{
					mask.sortingLayerName = sortingLayerName;
				});
			}
			foreach (var area in GetComponentsInChildren<ComparableArea>()) {
				area.transform.position = new Vector3(area.transform.position.x, area.transform.position.y, basePosZ + 0.02f);
			}
		}

		public void Close()
		{
			// Listeners are told right away, before the exit animation; the object is destroyed
			// only after it ends, and OnDestroy then takes it out of the shared list.
			OnClose?.Invoke();
			AnimateOut(() => {
				Destroy(gameObject);
			});
		}
	}
}

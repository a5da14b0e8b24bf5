/*
 * Draws a black copy of the sprite in a child object, shifted by Offset, faded to Alpha and sorted
 * one below the source plus SortingOrderOffset. The child is created on the first enable and
 * copies the sprite and material only then; each enable re-copies sorting, mask, flips and
 * position, and disable just hides the child. The setters re-run the enable logic while enabled so
 * changes show at once.
 */
using Common.Ext;
using UnityEngine;

namespace Common.GFX
{
	[RequireComponent(typeof(SpriteRenderer))]
	public class SpriteShadow : MonoBehaviour
	{
		public Vector2 Offset
		{
			get => offset;
			set
			{
				offset = value;
				if (enabled)
				{
					OnEnable();
				}
			}
		}
		public float Alpha
		{
			get => alpha;
			set
			{
				alpha = value;
				if (enabled)
				{
					OnEnable();
				}
			}
		}
		public int SortingOrderOffset
		{
			get => sortingOrderOffset;
			set
			{
				sortingOrderOffset = value;
				if (enabled)
				{
					UpdateSortingOrder();
				}
			}
		}

		[SerializeField]
		private Vector2 offset = Vector2.one;
		[SerializeField]
		private float alpha = 0.5f;
		[SerializeField]
		private int sortingOrderOffset = 0;

		private SpriteRenderer spriteRenderer;
		private SpriteRenderer shadowSprite;

		private void OnEnable()
		{
			if (!spriteRenderer)
			{
				spriteRenderer = GetComponent<SpriteRenderer>();
				var go = new GameObject("[shadow]");
				go.transform.parent = transform;
				shadowSprite = go.AddComponent<SpriteRenderer>();
				shadowSprite.sprite = spriteRenderer.sprite;
				shadowSprite.material = spriteRenderer.material;
				shadowSprite.color = Color.black;
			}

			if (shadowSprite)
			{
				shadowSprite.sortingLayerID = spriteRenderer.sortingLayerID;
				// Example: source order 10 with offset 0 puts the shadow at 9, behind the source.
				shadowSprite.sortingOrder =  spriteRenderer.sortingOrder - 1 + sortingOrderOffset;
				shadowSprite.maskInteraction = spriteRenderer.maskInteraction;
				shadowSprite.renderingLayerMask = spriteRenderer.renderingLayerMask;
				shadowSprite.flipX = spriteRenderer.flipX;
				shadowSprite.flipY = spriteRenderer.flipY;
				shadowSprite.transform.position = transform.position + (Vector3)offset;
				shadowSprite.gameObject.SetActive(true);
				shadowSprite.color = shadowSprite.color.WithAlpha(alpha);
			}
		}

		/// <summary>
		/// Needed after the source's sorting order changes, since the shadow copies it only on
		/// enable.
		/// </summary>
		public void UpdateSortingOrder()
		{
			shadowSprite.sortingOrder = spriteRenderer.sortingOrder - 1 + sortingOrderOffset;
		}

		private void OnDisable()
		{
			if (shadowSprite)
			{
				shadowSprite.gameObject.SetActive(false);
			}
		}
	}
}

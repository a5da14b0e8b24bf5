/*
 * Gives a group of sprites a uniform silhouette look. Each SpriteRenderer on this object and its
 * children gets a shared mask material and a flat colour, with per-name overrides from
 * OtherColors. When SelfPhoto is set, those renderers are hidden instead, and one SpriteRenderer
 * on this object shows the photo. ToBack, ToFront and ToLayer move either that photo renderer,
 * once it exists, or all the child renderers between sorting layers.
 */
using System;
using System.Linq;
using UnityEngine;
using Common;
using Common.Ext;

namespace App.GFX
{
    /// <summary>
    /// Colour override for sprites whose GameObject names appear in Name, a comma-separated list.
    /// For example, "EyeL, EyeR" matches objects named EyeL or EyeR, because each entry is trimmed
    /// and then compared exactly.
    /// </summary>
    [Serializable]
    public class OutlinerSpec
    {
        [SerializeField]
        private string name = "name";

        [SerializeField]
        private Color color = Common.UX.Colors.LightGray;

        public string Name => name;
        public Color Color => color;
    }

    public class Outliner : MonoBehaviour
    {
        [SerializeField]
        private string sortingBackLayerName = "Background";

        [SerializeField]
        private string sortingFrontLayerName = "Background.Face";

        public Sprite SelfPhoto;

        [SerializeField]
        private Color baseColor;

        [SerializeField]
        private OutlinerSpec[] otherColors;
        /// <summary>
        /// Set only in the SelfPhoto branch of Start; whether it exists decides if the layer
        /// methods act on the photo or on the children.
        /// </summary>
        private SpriteRenderer selfPhotoRenderer;

        public string SortingBackLayerName
        {
            get { return sortingBackLayerName; }
            set { sortingBackLayerName = value; }
        }
        public string SortingFrontLayerName
        {
            get { return sortingFrontLayerName; }
            set { sortingFrontLayerName = value; }
        }
        public Color BaseColor
        {
            get { return baseColor; }
            set { baseColor = value; }
        }
        public OutlinerSpec[] OtherColors
        {
            get { return otherColors; }
            set { otherColors = value; }
        }

        public void Start()
        {
            if (SelfPhoto)
            {
                // Collects the renderers of this object and its active children and hides them all
                // before the photo renderer is added.
                GetComponentsInChildren<SpriteRenderer>().ForEach((spriteRenderer) =>
                {
                    spriteRenderer.enabled = false;
                });
                selfPhotoRenderer = gameObject.GetComponentOrCreate<SpriteRenderer>();
                selfPhotoRenderer.sprite = SelfPhoto;
                selfPhotoRenderer.sortingLayerName = sortingBackLayerName;
            }
            else
            {
                Outline();
            }
        }

        public void Outline()
        {
            GetComponentsInChildren<SpriteRenderer>()
                .ForEach((spriteRenderer) =>
                {
                    // Assigning sharedMaterial keeps every renderer on the one configured material
                    // instead of making a copy for each.
                    spriteRenderer.sharedMaterial = Deps.ViewConfiguration.Get.SpriteMaskMaterial;
                    spriteRenderer.color = baseColor;
                    // An empty back layer name leaves each renderer's sorting layer as it was.
                    if (sortingBackLayerName != string.Empty)
                    {
                        spriteRenderer.sortingLayerName = sortingBackLayerName;
                    }

                    // The first spec whose name list matches wins; renderers matched by no spec
                    // keep baseColor.
                    foreach (var it in otherColors)
                    {
                        if (it.Name.Split(',').Any(s => s.Trim() == spriteRenderer.gameObject.name))
                        {
                            spriteRenderer.color = it.Color;
                            break;
                        }
                    }
                })
            ;
        }

        /// <summary>
        /// Acts on the photo renderer when Start created one, otherwise on every child renderer; an
        /// empty back layer name changes nothing.
        /// </summary>
        public void ToBack()
        {
            if (selfPhotoRenderer)
            {
                if (sortingBackLayerName != string.Empty)
                {
                    selfPhotoRenderer.sortingLayerName = sortingBackLayerName;
                }
            }
            else
            {
                GetComponentsInChildren<SpriteRenderer>()
                    .ForEach((spriteRenderer) =>
                    {
                        if (sortingBackLayerName != string.Empty)
                        {
                            spriteRenderer.sortingLayerName = sortingBackLayerName;
                        }
                    })
                ;
            }
        }

        public void ToFront()
        {
            if (selfPhotoRenderer)
            {
                if (sortingBackLayerName != string.Empty)
                {
                    selfPhotoRenderer.sortingLayerName = sortingFrontLayerName;
                }
            }
            else
            {
                GetComponentsInChildren<SpriteRenderer>()
                    .ForEach((spriteRenderer) =>
                    {
                        if (sortingFrontLayerName != string.Empty)
                        {
                            spriteRenderer.sortingLayerName = sortingFrontLayerName;
                        }
                    })
                ;
            }
        }

        /// <summary>
        /// Moves renderers to any sorting layer; for the children the name is applied without
        /// checking whether it is empty.
        /// </summary>
        public void ToLayer(String layer)
        {
            if (selfPhotoRenderer)
            {
                if (sortingBackLayerName != string.Empty)
                {
                    selfPhotoRenderer.sortingLayerName = layer;
                }
            }
            else
            {
                GetComponentsInChildren<SpriteRenderer>()
                    .ForEach((spriteRenderer) =>
                    {
                        spriteRenderer.sortingLayerName = layer;
                    })
                ;
            }
        }
    }
}

/*
 * A ScriptableObject asset, created from the "Game/GameViewConfiguration" menu, holding shared
 * view assets: a sprite, sprite materials, HUD prefabs, comparable-area rendering settings and
 * effect prefabs. Each is exposed as a read-only property. HUDProgressView.Create and
 * HUDProgressesView.Create read their prefabs from it through Deps.ViewConfiguration.Get.
 */
using Common.Ext;
using UnityEngine;

namespace App.View
{
    [CreateAssetMenu(fileName = "GameViewConfiguration", menuName = "Game/GameViewConfiguration")]
    public class GameViewConfiguration : ScriptableObject
    {
        [SerializeField] private Sprite square4x4Sprite;
        [SerializeField] private Material defaultSpriteMaterial;
        [SerializeField] private Material fillSpriteMaterial;
        [SerializeField] private Material spriteMaskMaterial;

        [SerializeField] private GameObject hudTextPrefab;
        [SerializeField] private GameObject hudProgressPrefab;
        [SerializeField] private GameObject hudProgressesPrefab;

        [Space] [SerializeField] private Material comparableAreaMaterial;
        /// <summary>
        /// The default is semi-transparent blue, which applies until the value is changed in the
        /// inspector.
        /// </summary>
        [SerializeField] private Color comparableAreaColor = Color.blue.WithAlpha(0.5f);
        /// <summary>
        /// This must name a sorting layer defined in the project.
        /// </summary>
        [SerializeField] private string comparableAreaSortingLayer = "UI";
        [SerializeField] private int comparableAreaSortingOrder;

        [SerializeField] private GameObject dustBigEffect;

        [SerializeField] private GameObject sparkElectricEffect;

        public Sprite Square4X4Sprite => this.square4x4Sprite;
        public Material DefaultSpriteMaterial => this.defaultSpriteMaterial;
        public Material FillSpriteMaterial => this.fillSpriteMaterial;
        public Material SpriteMaskMaterial => this.spriteMaskMaterial;

        public GameObject HudTextPrefab => this.hudTextPrefab;
        /// <summary>
        /// HUDProgressView.Create instantiates this one and adds the component if the prefab lacks
        /// it. HUDProgressesView.Create uses the next one and throws if the prefab has no
        /// HUDProgressesView.
        /// </summary>
        public GameObject HUDProgressPrefab => this.hudProgressPrefab;
        public GameObject HUDProgressesPrefab => this.hudProgressesPrefab;

        public Material ComparableAreaMaterial => this.comparableAreaMaterial;
        public Color ComparableAreaColor => this.comparableAreaColor;
        public string ComparableAreaSortingLayer => this.comparableAreaSortingLayer;
        public int ComparableAreaSortingOrder => this.comparableAreaSortingOrder;
        public GameObject DustBigEffect => this.dustBigEffect;
        public GameObject SparkElectricEffect => this.sparkElectricEffect;
    }
}

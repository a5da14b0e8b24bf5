/*
 * Drives one space-station block on screen from its StationBlockInfo model. Assigning Model
 * renders sprites and wires the selectable object, then builds six ObservableValue watchers over
 * the model; Update polls them every frame so changes in top block, colour, state and titles reach
 * their render callbacks. A state change to DESTRUCTED removes the block and asks the station view
 * to re-render, and REQUIRE_DESTRUCTED shows a destroy-goal HUD icon. The global inspected
 * selection is read to decide whether resource levels are shown, and is cleared when the block
 * goes away.
 */
using System;
namespace App.View.Space {
    using UnityEngine;
    using UnityEngine.UI;
    using System.Linq;
    using TMPro;
    using Common;
    using Common.DI;
    using Common.Unity;
    using Common.Unity.Views;
    using Common.Unity.Attributes;
    using Common.UX;
    using Common.GFX;
    using App.Systems.Components;
    using App.BehaviourX;
    using App.DataTypes.Story;
    using App.Game;
    using Common.Audio;
    using static App.Game.GameSpaceStation;
    using DG.Tweening;
    using DG.Tweening.Core;
    using DG.Tweening.Plugins.Options;
    using Systems;
    using Common.Types;

    public class SpaceStationBlockView : AbstractComponent {
        [SerializeField] private BoxCollider2D collider2D;
        public BoxCollider2D Collider2D { get { return this.collider2D; } }
        [SerializeField] private BoxCollider2D pointInsideCollider2D;
        /// <summary>
        /// Falls back to the main collider when no separate point-inside collider is assigned.
        /// </summary>
        public BoxCollider2D PointInsideCollider2D { get { return this.pointInsideCollider2D != null ? this.pointInsideCollider2D : this.collider2D; } }
        [SerializeField] private SpriteRenderer insideGfx;
        [SerializeField] private SpriteRenderer outsideGfx;
        [SerializeField] private InteractiveObject2D interactiveObject2D;
        public InteractiveObject2D InteractiveObject2D { get { return this.interactiveObject2D; } }
        [SerializeField] private HUDTextView titleHud;
        /// <summary>
        /// The four connectors are only stored here; other code assigns and reads them.
        /// </summary>
        private GameObject connectorRight;
        private GameObject connectorLeft;
        private GameObject connectorTop;
        private GameObject connectorBottom;
        private StationBlockInfo model;

        public StationBlockInfo Model {
            get { return this.model; }
            set { this.SetModel(value); }
        }

        public GameObject ConnectorLeft {
            get { return this.connectorLeft; }
            set { this.connectorLeft = value; }
        }

        public GameObject ConnectorRight {
            get { return this.connectorRight; }
            set { this.connectorRight = value; }
        }

        public GameObject ConnectorTop {
            get { return this.connectorTop; }
            set { this.connectorTop = value; }
        }

        public GameObject ConnectorBottom {
            get { return this.connectorBottom; }
            set { this.connectorBottom = value; }
        }

        /// <summary>
        /// Renders first so sprites and selectable data exist before the watchers are created. The
        /// watcher lambdas capture the model parameter, not the field.
        /// </summary>
        private void SetModel(StationBlockInfo model) {
            this.model = model;
            this.Render();
            this.topBlockValue = ObservableValue<StationBlockInfo>.Create(()=> model.TopBlock, this.RenderTopBlock, true);
            this.stationBlockColor = ObservableValue<StoryStationBlockColor>.Create(()=> model.Color, this.RenderColoredSprite, true);
            this.blockState = ObservableValue<StationBlockState>.Create(()=> model.State, this.WhenChangeState, true);
            // Yields an empty title unless this block is the inspected selection, is WORKING and
            // has level resources.
            this.title = ObservableValue<string>.Create(()=> {
                if(SelectableHolder.InspectedSelectedObject != model) {
                    return "";
                }
                if(this.model == null || this.model.State != StationBlockState.WORKING) {
                    return "";
                }
                GameResources levelResources = this.model.GetLevelResources();
                if(levelResources.IsNotEmpty()) {
                    // Joins the resources as rich-text links separated by two spaces, each shown
                    // as its level title in the level colour.
                    return RichTexts.Links(levelResources, "  ", false, "", null, linkable => {
                        if(linkable is GameResource resource) {
                            StoryResourceLevel resourceLevel = resource.GetLevel();
                            // Resources without a level colour are drawn light gray.
                            var color = resource.GetLevelColor() ?? Colors.LightGray;
                            return RichTexts.Colored(resourceLevel.Title, color);
                        }
                        return "";
                    } , true);
                }
                return "";
            }, this.RenderTitle, true);
            this.hudTitle = ObservableValue<string>.Create(()=> model.Title, this.RenderHudTitle, true);
            // The getter always returns true, so this callback only ever receives true.
            this.hasCustomTitle = ObservableValue<bool>.Create(()=> true, this.RenderHasCustomTitle, true);
        }

        /// <summary>
        /// Searches the children on every access rather than caching the door.
        /// </summary>
        public SpaceStationLiftDoorView LiftDoor { get { return this.GetComponentInChildren<SpaceStationLiftDoorView>(); } }
        [SerializeField] private Transform hallTop;
        public Transform HallTop { get { return this.hallTop; } }
        [SerializeField] private Transform hallObjectTop;
        public Transform HallObjectTop { get { return this.hallObjectTop; } }
        [SerializeField] private Transform hallCenter;
        public Transform HallCenter { get { return this.hallCenter; } }
        [SerializeField] private Transform hallLeftEnter;
        public Transform HallLeftEnter { get { return this.hallLeftEnter; } }
        [SerializeField] private Transform hallRightEnter;
        public Transform HallRightEnter { get { return this.hallRightEnter; } }

        [SerializeField] private Transform insideCenter;
        public Transform InsideCenter { get { return this.insideCenter; } }
        [SerializeField] private Transform floorCenter;
        public Transform FloorCenter { get { return this.floorCenter; } }
        [SerializeField] private Transform topJoint;

        [SerializeField] private Transform[] shipPointIn;
        public Transform[] ShipPointIn { get { return this.shipPointIn; } }
        [SerializeField] private Transform[] shipPointOut;
        public Transform[] ShipPointOut { get { return this.shipPointOut; } }

        /// <summary>
        /// Static so it can be passed to Dependency.OnExists after this block's own game object is
        /// being destroyed.
        /// </summary>
        private static void OnExistsHandle(SpaceStationView instance) {
            instance.Render();
        }

        private void HideHud() {
            // Uses Unity's object truth test, so a HUD already destroyed elsewhere also counts as
            // absent.
            if(this.hud) {
                this.hud.Dispose();
                this.hud = null;
            }
        }

        /// <summary>
        /// Any previous HUD is removed first, so at most one HUD is alive per block.
        /// </summary>
        private void ShowHud(string text, Sprite icon) {
            this.HideHud();
            // Nothing is created when the text is blank and there is no icon, so a call with
            // neither only hides.
            if(!string.IsNullOrWhiteSpace(text) || icon != null) {
                this.hud = HUDTextView.Create("StationBlockHud");
                this.hud
                    .WithText(text)
                    .WithIcon(icon)
                    .SortingLayer("UI.Station")
                    .SetParent(this.selectableObject.transform)
                    .ShowAtLocal(Vector3.zero)
                    .SlideUpRestart(0.75f);
            }
        }

        /// <summary>
        /// Every state change clears the HUD; states other than the two handled here leave it
        /// hidden.
        /// </summary>
        private void WhenChangeState(StationBlockState value) {
            this.HideHud();
            if(value == StationBlockState.DESTRUCTED) {
                Destroy(this.gameObject);
                // The station view is asked to render again so the layout reflects the removed
                // block.
                Dependency.OnExists<SpaceStationView>(OnExistsHandle);
            }
            else if(value == StationBlockState.REQUIRE_DESTRUCTED) {
                this.ShowHud(null, Dependency.Get<GameIcons>().GoalDestroy);
            }
        }

        private void OnDestroy() {
            // Only clears the selection when it still points at this block's model, leaving other
            // selections alone.
            if(this.model != null && SelectableHolder.InspectedSelectedObject == this.model) {
                SelectableHolder.InspectedSelectedObject = null;
            }
        }

        [SerializeField] private InteractiveObject2D selectableObject;
        /// <summary>
        /// Declared but not read or written anywhere in this class.
        /// </summary>
        private TweenerCore<Vector3, Vector3, VectorOptions> tweenerCore;

        private ObservableValue<StationBlockInfo> topBlockValue;
        private ObservableValue<StoryStationBlockColor> stationBlockColor;
        private ObservableValue<StationBlockState> blockState;
        private ObservableValue<string> title;
        private ObservableValue<string> hudTitle;
        private ObservableValue<bool> hasCustomTitle;
        private HUDTextView hud;

        /// <summary>
        /// Each watcher is null until SetModel runs, hence the null-conditional calls.
        /// </summary>
        private void Update() {
            this.topBlockValue?.Update();
            this.stationBlockColor?.Update();
            this.blockState?.Update();
            this.title?.Update();
            this.hudTitle?.Update();
            this.hasCustomTitle?.Update();
        }

        private void RenderTopBlock(StationBlockInfo value) {
            if(this.topJoint) {
                // The joint is shown only while a block sits on top; this reads the model field
                // instead of the passed value.
                this.topJoint.gameObject.SetActive(this.model.TopBlock != null);
            }
        }

        /// <summary>
        /// Picks x between the hall's left and right entries and y slightly above the hall centre.
        /// With the centre at (10, 2) and no entry points, x falls in 7 to 13 and y in 2.15 to
        /// 2.25.
        /// </summary>
        public Vector2 FindRandomHallPosition() {
            Vector2 position = this.Transform.position;
            if(this.HallCenter) {
                position = this.HallCenter.position;
            }

            // Without entry transforms the hall is taken as 3 units either side of the base
            // position.
            Vector2 left = position - new Vector2(3f, 0f);
            Vector2 right = position + new Vector2(3f, 0f);

            // Only the x of an entry point is used; its y is ignored.
            if(this.HallLeftEnter) {
                left = this.HallLeftEnter.position;
            }

            if(this.HallRightEnter) {
                right = this.HallRightEnter.position;
            }

            return new Vector2(GameRandom.Default.Range(left.x, right.x), position.y + GameRandom.Default.Range(0.15f, 0.25f));
        }

        private void RenderColoredSprite(StoryStationBlockColor value) {
            if(!this.insideGfx) {
                return;
            }

            // Recolouring needs a truthy custom colour with as many colours as the pattern's
            // background colours; with 3 and 3 the sprites are fetched recoloured, with 2 and 3
            // the pattern's plain sprites are used.
            if(value && value.Custom && this.model.Pattern.BackgroundColors != null && this.model.Pattern.BackgroundColors.Count == value.Colors.Count) {
                // The datastore is given the base sprite plus a mapping built from the pattern's
                // colours and the custom colours.
                this.insideGfx.sprite = ColorSchemaSpriteDatastore.FetchSprite(this.model.Pattern.Background, new(this.model.Pattern.BackgroundColors, new(value.Colors)));
                if(this.outsideGfx) {
                    this.outsideGfx.sprite = ColorSchemaSpriteDatastore.FetchSprite(this.model.Pattern.OutsideBackground, new(this.model.Pattern.BackgroundColors, new(value.Colors)));
                }
            }
            else {
                this.insideGfx.sprite = this.model.Pattern.Background;
                if(this.outsideGfx) {
                    this.outsideGfx.sprite = this.model.Pattern.OutsideBackground;
                }
            }
        }

        private void Render() {
            if(this.model != null) {
                Transform trans = this.transform;
                Vector3 position = trans.position;

                // Builds an inside renderer at runtime when none was assigned, on the
                // Space.Station sorting layer with the configured default material.
                if(this.insideGfx == null) {
                    GameObject spriteGfx = new GameObject("[inside]");
                    spriteGfx.transform.parent = trans;
                    spriteGfx.transform.position = position;
                    this.insideGfx = spriteGfx.AddComponent<SpriteRenderer>();
                    this.insideGfx.sortingLayerName = "Space.Station";
                    this.insideGfx.sharedMaterial = Deps.ViewConfiguration.Get.DefaultSpriteMaterial;
                }

                this.RenderColoredSprite(this.model.Color);

                if(this.interactiveObject2D) {
                    this.interactiveObject2D.Value = this.model;
                    // The interactive object uses this block's collider if it has none of its own.
                    if(!this.interactiveObject2D.Collider2D) {
                        this.interactiveObject2D.Collider2D = this.collider2D;
                    }
                }

                if(this.selectableObject) {
                    this.selectableObject.Selectable = true;
                    this.selectableObject.Title = this.Model.Title;
                    this.selectableObject.Value = this.Model;
                }
            }
        }

        private void RenderTitle(string value) {
            if(this.titleHud) {
                this.titleHud.WithText(value);
                // The title HUD is hidden whenever the text is blank, which covers every case
                // where the title getter returns empty.
                this.titleHud.gameObject.SetActive(!string.IsNullOrWhiteSpace(value));
            }
            if(this.selectableObject) {
                // Resets the selectable's title to the model title rather than to the resource
                // text.
                this.selectableObject.Title = this.Model.Title;
            }
        }

        private void RenderHudTitle(string value) {
            if(this.selectableObject) {
                this.selectableObject.Title = value;
            }
        }

        private void RenderHasCustomTitle(bool value) {
            if(this.selectableObject) {
                this.selectableObject.Title = this.Model.Title;
            }
        }

        private void WhenDestroyed() {
            // Clears the model first; Render skips its work while the model is null.
            this.SetModel(null);
            Destroy(this.gameObject);
        }
    }
}

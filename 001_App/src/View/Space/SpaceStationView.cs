/*
 * Builds and refreshes the scene for a space station model, whose blocks form a graph linked
 * through top, bottom, left and right neighbours. Launch registers this view in the scene scope
 * and subscribes to the model's events. Build, object and move events re-render outward from the
 * affected block, and visits place persona views at the root block. Render walks the graph from
 * the root block, giving each block a prefab instance placed against an already placed neighbour,
 * then end caps, objects and, in build mode, half-transparent ghost blocks that build when
 * clicked. Created views are stored back on the model infos, so later passes reuse them and only
 * rebuild the connectors.
 */
using System;
using System.Collections.Generic;
using App.DB;
using App.DB.Data;
using static App.DB.Data.GameSpaceStationData;
using App.Game;
using App.Systems.Components;
using App.View.Space;
using Common;
using Common.Audio;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.Unity;
using Common.Unity.Components;
using Common.Unity.Ext;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;

namespace App.View.Space
{
    public partial class SpaceStationView : MonoBehaviour
    {
        [SerializeField]
        private GameObject newBlockPrefab;
        
        /// <summary>
        /// Instantiated as the end cap on a block's right side when it has no right neighbour, no
        /// build ghost is offered there, and its pattern has WithCaps set.
        /// </summary>
        [SerializeField]
        private GameObject capRightPrefab;
        
        /// <summary>
        /// Left-side counterpart of capRightPrefab, placed under the same conditions.
        /// </summary>
        [SerializeField]
        private GameObject capLeftPrefab;
        
        /// <summary>
        /// Fallback prefab for station objects whose type has no CustomPrefabView.
        /// </summary>
        [SerializeField]
        private GameObject objectPrefab;

        /// <summary>
        /// Serialized starting mode; changing it through the Mode property also re-renders.
        /// </summary>
        [SerializeField]
        private SpaceStationViewMode mode = SpaceStationViewMode.VIEW;
        
        [SerializeField]
        private GameObject busSpaceship;

        public SpaceStationViewMode Mode
        {
            get => mode;

            // The setter re-renders straight away, so build ghosts appear or vanish as soon as the
            // mode flips.
            set
            {
                mode = value;
                Render();
            }
        }

        private readonly InjectHolder<GameSpaceStation> model = Deps.SpaceStation;
       private readonly InjectHolder<GameUniverse> universe = Deps.Universe;

        private readonly Inject<App.DataTypes.Story.Story> story = Deps.Story;
        private readonly Inject<CameraMovement> cameraMovement = new(Deps.CameraMovement);
        private readonly Inject<CameraZoom> cameraZoom = new(Deps.CameraZoomWorldSpace);

        /// <summary>
        /// Block type and variant that build mode previews; RenderBuildConnector throws if
        /// buildBlock is null while build ghosts are rendered.
        /// </summary>
        private App.DataTypes.Story.StoryStationBlock buildBlock;
        private int buildBlockVariant;

        private GameObject busShip;

        public void Launch()
        {
            // DI
            Scope.Scene.Bind<SpaceStationView>().FromInstance(this);
            // Without a station model nothing is subscribed or drawn.
            if (model.Exists)
            {
                // All four structural events share WhenBuild, which re-renders starting from the
                // block the event reports.
                model.Get.OnBuild += WhenBuild;
                model.Get.OnNewFreeObject += WhenBuild;
                model.Get.OnNewObject += WhenBuild;
                model.Get.OnMoveObject += WhenBuild;
                model.Get.OnVisit += WhenVisit;
                model.Get.OnBuildMode += WhenBuildMode;
                Render();
            }
        }
        
        /// <summary>
        /// The block and variant are stored before Mode is set, because the setter's Render reaches
        /// RenderBuildConnector, which reads them.
        /// </summary>
        private void WhenBuildMode(bool buildMode, App.DataTypes.Story.StoryStationBlock block, int variant)
        {
            buildBlock = block;
            buildBlockVariant = variant;
            Mode = buildMode ? SpaceStationViewMode.BUILD : SpaceStationViewMode.VIEW;
        }

        private void WhenVisit(GamePersonaVisit visit)
        {
            var personaView = visit.Result.MiniView;
            // The holder converts to bool; the persona view keeps its own time scale when no
            // universe is present.
            if (universe)
            {
                personaView.TimeScale = universe.Get.TimeScale;
            }

            personaView.InjectVisit(visit);
            // The reparenting and placement run through Dispatcher.InvokeAsync rather than inline.
            // They set the x and y to the root block's InsideCenter and keep z, reset the scale
            // that parenting can change, and only then activate the view.
            Dispatcher.InvokeAsync(() =>
            {
                var t = personaView.transform;
                t.parent = transform;
                t.position = t.position.WithXY(model.Get.RootBlock.View.InsideCenter.position);
                t.localScale = Vector3.one;
                personaView.gameObject.SetActive(true);
            });
        }

        /// <summary>
        /// Hides the build menu when one is registered; the block argument is not read.
        /// </summary>
        private void CloseBuildNew(GameSpaceStation.StationBlockInfo nearBlock)
        {
            if (Common.DI.Dependency.TryGet(out BuildMenuView buildView))
            {
                buildView.Hide();
            }
        }

        /// <summary>
        /// Builds only if the near block has a view and a GameStationBuildController can be
        /// resolved, then re-renders the whole station.
        /// </summary>
        private void BuildNew(GameSpaceStation.StationBlockInfo nearBlock,
            GameSpaceStation.StationBlockJoinToDirection direction)
        {
            if (nearBlock.View != null)
            {
                if (Common.DI.Dependency.TryGet<GameStationBuildController>(out var buildController))
                {
                    buildController.Build(nearBlock, direction);
                    Render();
                }
            }
        }

        /// <summary>
        /// Initialize object view on any position
        /// </summary>
        public MiniObjectView InstantiateObjectView(StoryStationObject stationObject, Vector3 position, Transform parent)
        {
            // GetComponentOrCreate adds a MiniObjectView if the chosen prefab lacks one, so every
            // returned view can take ObjectType.
            var objectView = Instantiate(stationObject.CustomPrefabView ? stationObject.CustomPrefabView : objectPrefab,
                    position, Quaternion.identity, parent)
                .GetComponentOrCreate<MiniObjectView>();
            objectView.ObjectType = stationObject;
            return objectView;
        }

        /// <summary>
        /// Renders the full graph from the root block, then re-sorts gateway sprites by world
        /// position.
        /// </summary>
        public void Render()
        {
            if (model.Exists)
            {
                RenderBlock(model.Get.RootBlock);
                GetComponentsInChildren<SpaceStationBlockView>().ForEach(view =>
                {
                    if (view.Model != null && view.Model.Type != null && view.Model.Type.Kind == StoryStationBlockKind.GATEWAY)
                    {
                        view.GetComponentsInChildren<SpriteRenderer>().ForEach(spriteRenderer =>
                        {
                            var spriteTransform = spriteRenderer.transform;
                            // Sorting order is (int)(x*10 + y*100); a sprite at (2, 1.5) gets 20 +
                            // 150 = 170. Higher orders draw in front, so y weighs ten times more
                            // than x.
                            spriteRenderer.sortingOrder = (int)(spriteTransform.position.x * 10 + spriteTransform.position.y * 100);
                        });    
                    }
                });
                UpdateViewSize();
            }
        }

        /// <summary>
        /// Returns the offset from this view's position at which a new block is instantiated. It is
        /// derived from the local position of a neighbour that already has a view, and the zero
        /// vector when there is none.
        /// </summary>
        private Vector2 GetBlockPosition(GameSpaceStation.StationBlockInfo blockInfo)
        {
            Vector2 pos = Vector2.zero;
            
            GameSpaceStation.StationBlockInfo topBlock = null;
            // A vertical neighbour takes priority; the bottom one is used only when the top one is
            // missing or has no view.
            if (blockInfo.TopBlock != null && blockInfo.TopBlock.View)
            {
                topBlock = blockInfo.TopBlock;
            }
            else if (blockInfo.BottomBlock != null && blockInfo.BottomBlock.View)
            {
                topBlock = blockInfo.BottomBlock;
            }

            GameSpaceStation.StationBlockInfo sideBlock = null;
            var side = 1;
            // Side neighbours count only when no vertical neighbour with a view exists. The order
            // is: left with vertical links, right with vertical links, any left, any right. Left
            // gives side +1 (place to its right), right gives side -1.
            if (topBlock == null)
            {
                /* we need check in order:
                 * - first load left block, because of side config
                 * - children in left + top|bottom blocks
                 */
                if ((blockInfo.LeftBlock != null && blockInfo.LeftBlock.View) &&
                    (blockInfo.LeftBlock.TopBlock != null || blockInfo.LeftBlock.BottomBlock != null))
                {
                    sideBlock = blockInfo.LeftBlock;
                }
                else if ((blockInfo.RightBlock != null && blockInfo.RightBlock.View) &&
                         (blockInfo.RightBlock.TopBlock != null || blockInfo.RightBlock.BottomBlock != null))
                {
                    sideBlock = blockInfo.RightBlock;
                    side = -1;
                }
                else if (blockInfo.LeftBlock != null && blockInfo.LeftBlock.View)
                {
                    sideBlock = blockInfo.LeftBlock;
                }
                else if (blockInfo.RightBlock != null && blockInfo.RightBlock.View)
                {
                    sideBlock = blockInfo.RightBlock;
                    side = -1;
                }
            }
            
            if (topBlock != null)
            {
                var topBlockView = topBlock.View;
                var otherLocalPos = topBlockView ? topBlockView.transform.localPosition : Vector3.zero;
                // The vertical step is the neighbour prefab collider's size.y + offset.y. With the
                // neighbour at local y 2, size.y 4 and offset.y 0.5, a block below it gets y = 2 -
                // 4.5 = -2.5.
                if (topBlock.Pattern.Prefab.Collider2D)
                {
                    pos.y = otherLocalPos.y;
                    // Gateways, and blocks whose reference is their bottom neighbour, go up
                    // instead of down.
                    if (blockInfo.Type.Kind == StoryStationBlockKind.GATEWAY || blockInfo.BottomBlock == topBlock)
                    {
                        pos.y += topBlock.Pattern.Prefab.Collider2D.size.y + topBlock.Pattern.Prefab.Collider2D.offset.y;    
                    }
                    else
                    {
                        pos.y -= topBlock.Pattern.Prefab.Collider2D.size.y + topBlock.Pattern.Prefab.Collider2D.offset.y;
                    }
                }

                // Gateways keep x at 0 and take no x from the vertical neighbour.
                if (blockInfo.Type.Kind != StoryStationBlockKind.GATEWAY)
                {
                    pos.x = otherLocalPos.x;
                }
            }

            if (sideBlock != null)
            {
                var sideBlockView = sideBlock.View;
                var otherLocalPos = sideBlockView ? sideBlockView.transform.localPosition : Vector3.zero;
                if (sideBlock.Pattern.Prefab.Collider2D)
                {
                    pos.x = otherLocalPos.x;
                    // The x step is half the neighbour's width plus half this block's width
                    // (size.x + offset.x each). With a left neighbour at x 0, width 6 and own
                    // width 4: 0 + 3 + 2 = 5.
                    pos.x += (sideBlock.Pattern.Prefab.Collider2D.size.x +
                              sideBlock.Pattern.Prefab.Collider2D.offset.x) / 2 * side;
                }

                if (blockInfo.Pattern.Prefab.Collider2D)
                {
                    pos.x += (blockInfo.Pattern.Prefab.Collider2D.size.x + blockInfo.Pattern.Prefab.Collider2D.offset.x) / 2 * side;
                }

                // Side placement shares the neighbour's y.
                pos.y = otherLocalPos.y;
            }
            
            // Snapping keeps blocks on the pixel grid so neighbouring sprites meet without seams.
            return pos.SnapToPixel();
        }

        /// <summary>
        /// Removes the caps and build ghosts attached to a block, so each render pass recreates
        /// them instead of stacking copies.
        /// </summary>
        private void DestroyConnectors(GameSpaceStation.StationBlockInfo blockInfo)
        {
            var blockView = blockInfo.View;

            if (!blockView)
            {
                return;
            }
            
            if (blockView.ConnectorLeft != null)
            {
                // DestroyImmediate removes the object at once, so a connector created later in the
                // same pass is not caught. Nulling the field keeps the next call from touching a
                // destroyed object.
                DestroyImmediate(blockView.ConnectorLeft);
                blockView.ConnectorLeft = null;
            }
            
            if (blockView.ConnectorRight != null)
            {
                DestroyImmediate(blockView.ConnectorRight);
                blockView.ConnectorRight = null;
            }
            
            if (blockView.ConnectorTop != null)
            {
                DestroyImmediate(blockView.ConnectorTop);
                blockView.ConnectorTop = null;
            }

            if (blockView.ConnectorBottom != null)
            {
                DestroyImmediate(blockView.ConnectorBottom);
                blockView.ConnectorBottom = null;
            }
        }

        /// <summary>
        /// Creates a piece with blockCreator, makes it a child of the block, and places it against
        /// the block's side given by dir. It stores the piece in the matching Connector slot,
        /// optionally wires selection callbacks, and fades it when ghost is true.
        /// </summary>
        private void RenderConnector(GameSpaceStation.StationBlockInfo blockInfo, Func<GameObject> blockCreator, Vector2 dir, Action<GameSpaceStation.StationBlockInfo> onSelected = null, Action<GameSpaceStation.StationBlockInfo> onUnselected = null, bool ghost = false)
        {
            var blockView = blockInfo.View;
            
            if (blockView)
            {
                var pos = (Vector2)blockView.transform.position;

                var block = blockCreator.Invoke();
                block.transform.parent = blockView.transform;

                // Horizontal: move from the block centre by half of each collider's size.x +
                // offset.x. A block at x 10 with width 6 and a piece of width 2 going right puts
                // the piece at x 10 + 3 + 1 = 14.
                if (Mathf.Abs(dir.x) > 0.001f)
                {
                    if (blockView.Collider2D)
                    {
                        pos += dir * (blockView.Collider2D.size.x / 2 + blockView.Collider2D.offset.x / 2);
                    }

                    if (block.TryGetComponent<BoxCollider2D>(out var blockCollider2D))
                    {
                        pos += dir * (blockCollider2D.size.x / 2 + blockCollider2D.offset.x / 2);
                    }
                }
                else
                {
                    // Vertical offsets are subtracted, so Vector2.up places the piece below the
                    // block and Vector2.down above it.
                    if (blockView.Collider2D)
                    {
                        pos -= dir * (blockView.Collider2D.size.y / 2 + blockView.Collider2D.offset.y / 2);
                    }

                    if (block.TryGetComponent<BoxCollider2D>(out BoxCollider2D blockCollider2D))
                    {
                        pos -= dir * (blockCollider2D.size.y / 2 + blockCollider2D.offset.y / 2);
                    }
                }

                pos = pos.SnapToPixel();
                block.transform.position = pos;

                if (onSelected != null)
                {
                    // The interactive component is made selectable, and the callbacks get the host
                    // block's info, not the new piece.
                    var interactive = block.GetComponentOrCreate<InteractiveObject2D>();
                    interactive.Selectable = true;
                    interactive.OnSelected.AddListener(() => onSelected.Invoke(blockInfo));
                }

                if (onUnselected != null)
                {
                    var interactive = block.GetComponentOrCreate<InteractiveObject2D>();
                    interactive.Selectable = true;
                    interactive.OnUnselected.AddListener(() => onUnselected.Invoke(blockInfo));
                }

                // The slot is chosen by the sign of dir, not by where the piece ended up.
                if (Math.Abs(dir.x) > 0.0001f)
                {
                    if (dir.x > 0)
                    {
                        blockView.ConnectorRight = block;
                    }
                    else
                    {
                        blockView.ConnectorLeft = block;
                    }
                }
                else
                {
                    if (dir.y > 0)
                    {
                        blockView.ConnectorTop = block;
                    }
                    else
                    {
                        blockView.ConnectorBottom = block;
                    }
                }

                if (ghost)
                {
                    block.GetComponentsInChildren<SpriteRenderer>().ForEach(spriteRenderer =>
                    {
                        // Ghost pieces get alpha 0.5 on every sprite, marking them as previews.
                        spriteRenderer.color = spriteRenderer.color.WithAlpha(0.5f);
                    });
                }
            }
        }

        private void RenderObject(GameSpaceStation.StationObjectInfo objectInfo)
        {
            // Objects that already have a view are skipped, so repeated renders don't duplicate
            // them.
            if (objectInfo.Type && !objectInfo.View)
            {
                /* Create object instance */
                var blockInfo = objectInfo.Block;
                var view = InstantiateObjectView(objectInfo.Type, blockInfo.View.InsideCenter.transform.position, blockInfo.View.Transform);

                if (objectInfo.ViewPlaceKind == StoryStationObject.PlaceKindVariant.FREE)
                {
                    // A free object without a stored position gets a random hall spot only once;
                    // writing it back to CustomPosition keeps it in place across later renders.
                    if (!objectInfo.CustomPosition.HasValue)
                    {
                        Vector2 offset;
                        var spriteRect = objectInfo.Type.Sprite.rect;
                        // The sprite's pixel size in relative units; x becomes minus half the
                        // width to centre the sprite, and y stays the full height.
                        offset = spriteRect.size.PixelToRelative();
                        offset.x *= -0.5f; // center
                        objectInfo.CustomPosition = blockInfo.View.FindRandomHallPosition() + offset;
                    }

                    view.ApplyPosition(objectInfo.CustomPosition.Value);
                }
                else
                {
                    // Fixed placement reads the slot rectangle from the block pattern and applies
                    // only its position, turned from pixels into local units.
                    var localPosRect =
                        blockInfo.Pattern.GetRectFor(objectInfo.Type,
                            objectInfo.ViewPosition); // rect like (143 45 224 177)
                    view.ApplyLocalPosition(localPosRect.position.PixelToRelative()); // only position
                }

                // Injecting the view into the info last is what makes the check above skip this
                // object next time.
                view.InjectInfo(objectInfo);
                view.Render();
                objectInfo.InjectView(view);
            }
        }

        private void RenderObjects(GameSpaceStation.StationBlockInfo blockInfo)
        {
            // Objects need a block view to attach to; blocks without one are skipped.
            if (blockInfo.View)
            {
                foreach (var objectInfo in blockInfo.Objects)
                {
                    RenderObject(objectInfo);
                }
            }
        }

        private void RenderBlockGrid(GameSpaceStation.StationBlockInfo blockInfo)
        {
            // grid is hidden for standard viewing
            var gridView = new GameObject("[Grid]");
            var spriteRenderer = gridView.GetComponentOrCreate<SpriteRenderer>();
            spriteRenderer.sortingLayerName = "Foreground";
            spriteRenderer.color = Color.yellow;
            // The grid sprite uses Constants.VIEW_CELL_SIZE and a bottom-centre pivot (.5, 0), and
            // lies at the block origin. It is created inactive.
            spriteRenderer.sprite = blockInfo.Pattern.ViewGrid.ToSprite(Constants.VIEW_CELL_SIZE, 16, new Vector2(.5f, 0));
            gridView.transform.parent = blockInfo.View.transform;
            gridView.transform.localPosition = Vector3.zero;
            gridView.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows a clickable ghost of buildBlock joined to nearBlock in the given direction, if the
        /// join passes the pre-build checks.
        /// </summary>
        private void RenderBuildConnector(GameSpaceStation.StationBlockInfo nearBlock, GameSpaceStation.StationBlockJoinToDirection direction)
        {
            if (nearBlock == null)
            {
                throw new ArgumentNullException(nameof(nearBlock));
            }
            if (buildBlock == null)
            {
                throw new Exception($"{nameof(buildBlock)} is not set, it's null");
            }
            
            var buildBlockData = new StationBlockData()
            {
                Block = buildBlock,
                Variant = buildBlockVariant,
            };
            
            // A temporary info that is not added to the model. Its link to nearBlock is one-way,
            // from the new block, so the conflict checks can locate it.
            var blockInfo = new GameSpaceStation.StationBlockInfo(buildBlockData);
            var dir = Vector2.zero;
            
            // The direction is relative to nearBlock: BOTTOM means the new block hangs below it,
            // so nearBlock becomes the new block's top neighbour and dir is up, which
            // RenderConnector turns into a downward offset.
            switch (direction)
            {
                case GameSpaceStation.StationBlockJoinToDirection.BOTTOM:
                    blockInfo.TopBlock = nearBlock;
                    dir = Vector2.up;
                    break;
                case GameSpaceStation.StationBlockJoinToDirection.TOP:
                    blockInfo.BottomBlock = nearBlock;
                    dir = Vector2.down;
                    break;
                case GameSpaceStation.StationBlockJoinToDirection.RIGHT:
                    blockInfo.LeftBlock = nearBlock;
                    dir = Vector2.right;
                    break;
                case GameSpaceStation.StationBlockJoinToDirection.LEFT:
                    blockInfo.RightBlock = nearBlock;
                    dir = Vector2.left;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
            }
            /*
             * Pre build check's
             */
            if (nearBlock.State != GameSpaceStation.StationBlockState.WORKING || 
                    (direction == GameSpaceStation.StationBlockJoinToDirection.LEFT && StationBlockUtils.IsLeftBlockConflict(blockInfo, model.Get.GetBlockAt)) 
                    || (direction == GameSpaceStation.StationBlockJoinToDirection.RIGHT && StationBlockUtils.IsRightBlockConflict(blockInfo, model.Get.GetBlockAt))
                    || (direction == GameSpaceStation.StationBlockJoinToDirection.BOTTOM && StationBlockUtils.IsBottomBlockConflict(blockInfo, model.Get.GetBlockAt))
                    || StationBlockUtils.IsBlockConflict(blockInfo, model.Get.GetBlockAt))
            {
                /* Erase join */
                blockInfo.UnJoinBlock();
                // The near block must be WORKING. Left, right and bottom joins have their own
                // conflict test; TOP relies only on the general IsBlockConflict check. On any
                // failure the temporary links are removed and no ghost is drawn.
                return;
            }
            
            /* Render */
            RenderConnector(nearBlock, () =>
            {
                // The ghost is a full instance of the block's prefab, titled with the translated
                // build label and the block title.
                var block = Instantiate(blockInfo.Pattern.Prefab.gameObject);
                if (block.TryGetComponent<InteractiveObject2D>(out var interactive))
                {
                    interactive.CursorKind = CursorKind.ACTION;
                    interactive.Title = $"{"button.game.build".T()}: {buildBlock.Title}";
                    interactive.OutlineEnabled = true;
                }

                if (block.TryGetComponent<SpaceStationBlockView>(out var blockView))
                {
                    blockView.Model = blockInfo;
                    blockInfo.InjectView(blockView);
                    // Binding the temporary info and rendering its objects makes the ghost preview
                    // its contents.
                    RenderObjects(blockInfo);
                }

                // Selecting the ghost builds the block, unselecting hides the build menu, and
                // ghost=true fades it.
                return block;
            }, dir, (GameSpaceStation.StationBlockInfo _) => BuildNew(nearBlock, direction), CloseBuildNew, true);
        }

        /// <summary>
        /// Decides whether side ghosts are offered next to a block: only gateways and lifts accept
        /// side joins.
        /// </summary>
        private bool CanBuildNear(GameSpaceStation.StationBlockInfo blockInfo)
        {
            if (buildBlock.Kind == StoryStationBlockKind.LIFT)
            {
                return blockInfo.Type.Kind == StoryStationBlockKind.GATEWAY || blockInfo.Type.Kind == StoryStationBlockKind.LIFT;
            }
            
            return blockInfo.Type.Kind == StoryStationBlockKind.GATEWAY || blockInfo.Type.Kind == StoryStationBlockKind.LIFT;
        }

        /// <summary>
        /// Depth-first walk of the block graph. The shared rendered set stops the walk from
        /// revisiting a block when neighbour links lead back to it.
        /// </summary>
        private void RenderBlock(GameSpaceStation.StationBlockInfo blockInfo, ISet<GameSpaceStation.StationBlockInfo> rendered = null)
        {
            rendered ??= new HashSet<GameSpaceStation.StationBlockInfo>();

            // Add returns false for a block already visited in this pass; blocks with no Type are
            // marked but not drawn.
            if (rendered.Add(blockInfo) && blockInfo.Type != null)
            {
                if (!blockInfo.View)
                {
                    // The view is made before any neighbour is visited, so each neighbour reached
                    // through this block finds it in GetBlockPosition.
                    var lastView = transform.position;
                    var position = lastView + (Vector3)GetBlockPosition(blockInfo);
                    var blockView = Instantiate(blockInfo.Pattern.Prefab, position, Quaternion.identity, transform);
                    blockView.gameObject.name = $"[Block '{blockInfo.Type.name}']";
                    blockView.Model = blockInfo;
                    blockInfo.InjectView(blockView);
                    RenderBlockGrid(blockInfo);
                }

                /* Delete old/selected connectors */
                DestroyConnectors(blockInfo);

                /* Connectors */
                if (blockInfo.TopBlock != null)
                {
                    RenderBlock(blockInfo.TopBlock, rendered);
                }

                if (blockInfo.BottomBlock != null)
                {
                    // The bottom side has no caps; in build mode a bottom ghost is offered only
                    // when a lift is being built under a lift.
                    RenderBlock(blockInfo.BottomBlock, rendered);
                }
                else if (mode == SpaceStationViewMode.BUILD &&
                         buildBlock.Kind == StoryStationBlockKind.LIFT &&
                         blockInfo.Type.Kind == StoryStationBlockKind.LIFT) 
                {
                    RenderBuildConnector(blockInfo, GameSpaceStation.StationBlockJoinToDirection.BOTTOM);
                }

                // Each side gets, in order of preference: the real neighbour, a build ghost, or an
                // end cap when the pattern uses caps.
                if (blockInfo.LeftBlock != null)
                {
                    RenderBlock(blockInfo.LeftBlock, rendered);
                } 
                else if (mode == SpaceStationViewMode.BUILD && CanBuildNear(blockInfo))
                {
                    RenderBuildConnector(blockInfo, GameSpaceStation.StationBlockJoinToDirection.LEFT);
                } 
                else if (blockInfo.Pattern.WithCaps)
                {
                    RenderConnector(blockInfo, () => Instantiate(capLeftPrefab), Vector2.left);
                }
                
                if (blockInfo.RightBlock != null)
                {
                    RenderBlock(blockInfo.RightBlock, rendered);
                } 
                else if (mode == SpaceStationViewMode.BUILD && CanBuildNear(blockInfo))
                {
                    RenderBuildConnector(blockInfo, GameSpaceStation.StationBlockJoinToDirection.RIGHT);
                } 
                else if (blockInfo.Pattern.WithCaps)
                {
                    RenderConnector(blockInfo, () => Instantiate(capRightPrefab), Vector2.right);
                }
            
                /* Render objects */
                RenderObjects(blockInfo);
            }
        }

        private void WhenBuild(GameSpaceStation.StationBlockInfo blockInfo)
        {
            // A fresh rendered set is created, so the walk starts at the changed block and spreads
            // through the whole connected graph.
            RenderBlock(blockInfo);
        }

        /// <summary>
        /// Clears each block view's Model before removing it immediately, so a following Render
        /// finds no old views.
        /// </summary>
        public void Clear()
        {
            GetComponentsInChildren<SpaceStationBlockView>().ForEach(view =>
            {
                view.Model = null;
                DestroyImmediate(view.gameObject);
            });
        }
    }
}

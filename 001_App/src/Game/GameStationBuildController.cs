/*
 * Drives station construction from player input every frame. A ghost of the object being placed or
 * moved follows the cursor, snaps to the grid of the block under it and is tinted by whether
 * placement is allowed. A click then runs Build or Move through a closure prepared in TryBuilding.
 * StartTryMove pauses the universe and locks time scale for a move, and the paths that end a move
 * release both: EndMove, the pushed "move-object" cancel action and a repeat StartTryMove. Hotkeys
 * in Update start moves and request or cancel destruction, and the block Build overload checks
 * tech limits and pays before adding a block.
 */
using System;
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.Command;
using App.Game.Inventory;
using App.Game.Support;
using App.Game.Task;
using App.Game.Tech;
using App.Systems;
using App.Systems.Components;
using App.View;
using App.View.Support;
using Common;
using Common.Audio;
using Common.DI;
using Common.Ext;
using Common.Input;
using Common.Types;
using Common.Unity;
using Common.Unity.Ext;
using Common.UX;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using Logger = Common.Log.Logger;

namespace App.Game {
    public class GameStationBuildController : MonoBehaviour {
        /// <summary>
        /// When true, new objects and removed objects finish at once instead of being queued for
        /// construction or destruction.
        /// </summary>
        [SerializeField] private bool fastConstruction;
        [SerializeField] private bool pauseOnBuild = true;
        [SerializeField] private GameObject objectPrefab;

        [SerializeField] private Material successMaterial;
        [SerializeField] private Material failedMaterial;

        [SerializeField] private SFX buildSound;

        /// <summary>
        /// Object type that completes at once when it is built while the station has no instance of
        /// it in NORMAL state; see the object Build overload.
        /// </summary>
        [SerializeField] private StoryStationObject builderStationObject;

        // ReSharper disable once InconsistentNaming
        private readonly InjectHolder<GameSpaceStation> station = Deps.SpaceStation;
        private readonly InjectHolder<GameProtagonist> protagonist = Deps.Protagonist;
        private readonly InjectHolder<GameUniverse> universe = Deps.Universe;
        private readonly InjectHolder<GameTech> tech = Deps.Tech;
        private readonly InjectHolder<Story> story = Deps.Story;

        /// <summary>
        /// Ghost preview that follows the cursor; it is recreated whenever the type to place
        /// changes and destroyed when there is none.
        /// </summary>
        private MiniObjectView buildObjectView;
        private readonly Inject<GameIcons> icons;
        /// <summary>
        /// Unpause callback from PauseAndUnpauseAction, taken when a move starts; whichever path
        /// ends the move invokes it once and clears it.
        /// </summary>
        private Action onEndMoveAction;

        public bool FastConstruction {
            get => fastConstruction;
            set => fastConstruction = value;
        }

        public bool PauseOnBuild {
            get => pauseOnBuild;
            set => pauseOnBuild = value;
        }

        private void Start() {
            GameUniverse.Triggers.On("Mode", OnModeTrigger);
        }

        private void OnDestroy() {
            GameUniverse.Triggers.Off("Mode", OnModeTrigger);
        }

        /// <summary>
        /// Any mode change ends a move in progress, releasing its cancel action, time-scale lock
        /// and pause, and drops the build state so no ghost carries into the next mode.
        /// </summary>
        private void OnModeTrigger(string tr, object obj) {
            if (station) {
                if (station.Get.BuildState?.MoveObject != null) {
                    EndMove();
                }

                station.Get.BuildState = null;
            }
        }

        /// <summary>
        /// While moving, the target is the moved object's type; otherwise it is the type chosen for
        /// building, or null outside build mode.
        /// </summary>
        private StoryStationObject FetchBuildObject() {
            var moveObject = station.Get.BuildState?.MoveObject;

            if (moveObject != null) {
                return moveObject.Type;
            }

            return station.Get.BuildState?.BuildObject;
        }

        private GameSpaceStation.StationObjectInfo FetchPrototypeObject() => station.Get.BuildState?.MoveObject;

        /// <summary>
        /// Registered with the camera so it follows cursor position only while the station is in
        /// building state; false when no station is available.
        /// </summary>
        private bool IsControlByCursorPositionCondition() => Deps.SpaceStation.GetOrDefault?.IsBuildingState ?? false;

        private void TryBuilding() {
            var buildObject = FetchBuildObject();
            var prototypeObject = FetchPrototypeObject();

            // The ghost is torn down when there is nothing to place or its type no longer matches;
            // DestroyImmediate removes it now, so the replacement below is created in the same
            // frame and not alongside a copy whose destruction is deferred.
            if (buildObject == null && buildObjectView != null ||
                (buildObjectView && buildObjectView.ObjectType != buildObject)) {
                DestroyImmediate(buildObjectView.gameObject);

                buildObjectView = null;
            }

            if (buildObject != null && buildObjectView == null) {
                // A type's own CustomPrefabView is preferred over the shared objectPrefab.
                var buildObjectGO = Instantiate(buildObject.CustomPrefabView ? buildObject.CustomPrefabView : objectPrefab);

                buildObjectView = buildObjectGO.GetComponentOrCreate<MiniObjectView>();
                buildObjectView.ObjectType = buildObject;
                buildObjectView.BuildMode = true;

                // Outlines are turned off and a high sorting order draws the ghost above the
                // station art.
                buildObjectView.GetComponentsInChildren<InteractiveObject2D>().ForEach(object2D => object2D.OutlineEnabled = false);
                buildObjectView.SortingOrder = 1000;

                // Flip handling applies only when moving, so Refresh gives the ghost the flip
                // state of the existing object.
                if (buildObject.HorizontalFlippable && prototypeObject != null) {
                    var flipped = buildObjectGO.GetComponentOrCreate<MiniHorizontalFlippedObjectView>();

                    flipped.FlippableTransforms = buildObjectView.GetComponentsInChildren<SpriteRenderer>().Select(spriteRenderer => spriteRenderer.transform).Concat(
                        buildObjectView.GetComponentsInChildren<SpriteMask>().Select(mask => mask.transform)
                    ).ToArray();

                    flipped.Refresh(prototypeObject);
                }
            }

            if (buildObjectView) {
                var success = false;
                var canPlace = false;

                // Null when the cursor is outside every block; the ghost then floats at the cursor
                // and a click places nothing.
                var blockInfo = station.Get.FindBlockWherePointInsideView(UniInput.CursorWorldPosition);

                var objectViewSize = buildObject.ViewGrid.GetSize(Constants.VIEW_CELL_SIZE);
                // Offset that shifts the ghost left by half its width and up by half its height,
                // using integer division: a 5 by 3 view gives (-2, 1).
                var viewSize = new Vector2Int(-objectViewSize.x / 2, objectViewSize.y / 2);
                var position = UniInput.CursorWorldPosition + viewSize.ToRelative();
                Action blockOperationWithObject = null;

                if (blockInfo != null) {
                    var patternRect = blockInfo.Pattern.GetRectFor(buildObject, Vector2Int.zero);
                    var patternPosition = patternRect.position;

                    // Cursor offset from the pattern origin of the block, corrected by the same
                    // centring offset; negating x makes both axes count away from the origin,
                    // columns to the right and rows downward, and dividing by VIEW_CELL_SIZE turns
                    // pixels into grid cells.
                    var delta = (Vector2) blockInfo.View.transform.position - UniInput.CursorWorldPosition + patternPosition.PixelToRelative() - viewSize.ToRelative();
                    delta.x *= -1;
                    delta = delta.RelativeToPixel();

                    var viewPosition = delta / Constants.VIEW_CELL_SIZE;

                    // A pattern that fixes a row for the object's first place kind overrides the
                    // cursor's row, so such objects slide only sideways; PlaceKinds must be
                    // non-empty or First throws.
                    var desiredRow = blockInfo.Pattern.GetPlaceRow(buildObject.PlaceKinds.First(), buildObject.ViewGrid);

                    if (desiredRow is int desiredRowValue) {
                        viewPosition.y = desiredRowValue;
                    }

                    // Rationalize
                    var rationalizedCoords = blockInfo.Pattern.GetRectFor(buildObject, viewPosition.RoundToInt());

                    // The ghost is drawn at the snapped rect for the rounded cell, not at the raw
                    // cursor, and the same rounded cell is checked and later built on.
                    position = (Vector2) blockInfo.View.transform.position + rationalizedCoords.position.PixelToRelative();

                    success = blockInfo.CanAddObject(buildObject, viewPosition.RoundToInt());
                    // canPlace records that the spot is free. It stays true when success is later
                    // cleared for cost or stock reasons, so a click can explain why building was
                    // refused.
                    canPlace = success;

                    // Runs only on a click. It captures this frame's block and rounded cell,
                    // builds when no object is being moved and moves otherwise, and on success
                    // clears the selection and inspects the placed type or the moved object.
                    blockOperationWithObject = () => {
                        EditorDebug.Log("Try build");

                        if (prototypeObject == null ? Build(blockInfo, buildObject, viewPosition.RoundToInt()) : Move(blockInfo, prototypeObject, viewPosition.RoundToInt())) {
                            if (Dependency.TryGet<InteractiveObject2DSystem>(out var system)) {
                                system.Unselect();

                                SelectableHolder.InspectedSelectedObject = (object) prototypeObject ?? buildObject;
                            }
                        }
                    };
                }

                // The cast to object lets ?? choose between two unrelated types, so the inspector
                // shows the moved object or, when building, the object type.
                SelectableHolder.InspectedSelectedObject = (object) prototypeObject ?? buildObject;

                // When a new object can no longer be afforded or is out of stock, build mode is
                // left and the frame ends here, before the ghost is tinted or moved.
                if (prototypeObject == null && !station.Get.CanBuild(buildObject)) {
                    success = false;

                    if (station.Get.BuildState?.BuildObject != null) {
                        station.Get.BuildState = null;

                        return;
                    }
                }

                // A null block also counts as non-standard here, so off-block or on a non-standard
                // block an object without ElevatorSupported is refused; canPlace is cleared too,
                // which suppresses the resource message on a click.
                if (blockInfo?.Type.Kind is not StoryStationBlockKind.STANDARD && !buildObject.ElevatorSupported) {
                    if (prototypeObject?.Type.ElevatorSupported != true || blockInfo?.Type.Kind != StoryStationBlockKind.LIFT) {
                        success = canPlace = false;
                    }
                }

                // Every sprite of the ghost gets the success or failure material for this frame's
                // result.
                buildObjectView.GetComponentsInChildren<SpriteRenderer>().ForEach(spriteRenderer => {
                    var material = success ? successMaterial : failedMaterial;

                    spriteRenderer.sharedMaterial = material;
                });

                buildObjectView.transform.MoveTo(position.SnapToPixel());

                // Clicks over UI elements are ignored, so pressing a button in build mode does not
                // also place the object.
                if (UniInput.IsActionDown()) {
                    if (success) {
                        if (EventSystem.current.IsPointerOverGameObject() == false && blockOperationWithObject != null) {
                            blockOperationWithObject();
                        }
                    } else if (canPlace) {
                        if (EventSystem.current.IsPointerOverGameObject() == false) {
                            // Inventory-backed objects are refused for lack of stock and all
                            // others for lack of resources, and the message shown differs to
                            // match.
                            if (buildObject.Inventoriable) {
                                GameWindows.ShowFailedAction("gm.build.no.more.objects.msg".T(buildObject.Title.Bolded()));
                            } else {
                                GameWindows.ShowNotEnoughResources(GameCosts.Of(buildObject));
                            }
                        }

                        if (Dependency.TryGet<InteractiveObject2DSystem>(out var system)) {
                            system.Unselect();

                            SelectableHolder.InspectedSelectedObject = (object) prototypeObject ?? buildObject;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Toggles a move. The first call for a movable object pauses the universe, locks time
        /// scale, pushes a "move-object" cancel action that undoes both and enters build state with
        /// the object, then returns true; a call while a move is active ends it the same way and
        /// returns false, as does any call for an object that cannot move.
        /// </summary>
        public bool StartTryMove(GameSpaceStation.StationObjectInfo what) {
            if (what.IsAbleToMove) {
                if (station.Get.BuildState?.MoveObject == null) {
                    // Pause and time-scale lock are keyed by the class name, so each unlock in
                    // this class passes the same key.
                    onEndMoveAction = Deps.Universe.GetOrDefault?.PauseAndUnpauseAction($"{nameof(GameStationBuildController)}");
                    Deps.Universe.GetOrDefault?.LockTimeScale($"{nameof(GameStationBuildController)}");

                    // Runs if the move is cancelled from outside; the finally block clears the
                    // build state and unpauses even if unlocking throws.
                    GameController.PushCancelAction("move-object", () => {
                        try {
                            Deps.Universe.GetOrDefault?.UnlockTimeScale($"{nameof(GameStationBuildController)}");
                        }
                        finally {
                            (station.Get).BuildState = null;

                            onEndMoveAction?.Invoke();
                            onEndMoveAction = null;
                        }
                    });

                    station.Get.BuildState = new GameSpaceStationBuildState(what);

                    return true;
                }

                GameController.PopCancelAction("move-object");

                try {
                    Deps.Universe.GetOrDefault?.UnlockTimeScale($"{nameof(GameStationBuildController)}");
                }
                finally {
                    (station.Get).BuildState = null;

                    onEndMoveAction?.Invoke();
                    onEndMoveAction = null;
                }
            }

            return false;
        }

        /// <summary>
        /// Without a station or a default prefab the controller does nothing this frame, neither
        /// hotkeys nor the ghost.
        /// </summary>
        private void Update() {
            if (!station) {
                return;
            }

            if (!objectPrefab) {
                return;
            }

            // Removing before adding stops the registration, repeated every frame, from piling up
            // duplicate conditions.
            if (Dependency.TryGet<CameraMovement>(out var cameraMovement)) {
                cameraMovement.RemoveControlByCursorPositionCondition(IsControlByCursorPositionCondition);
                cameraMovement.AddControlByCursorPositionCondition(IsControlByCursorPositionCondition);
            }

            if (GameController.IsLockedHotKeys == false) {
                if (UniInput.IsMovingObjectDown()) {
                    if (SelectableHolder.InspectedSelectedObject is GameSpaceStation.StationObjectInfo info) {
                        StartTryMove(info);
                    }
                }
            }

            if (GameController.IsLockedHotKeys == false) {
                if (UniInput.IsRemoveObjectDown()) {
                    if (SelectableHolder.InspectedSelectedObject is GameSpaceStation.StationObjectInfo info) {
                        // The remove key toggles: an object already in NEW_DESTROY has its
                        // destruction cancelled when that is allowed; otherwise destruction is
                        // requested, and with FastConstruction it starts and finishes at once.
                        if (info.State == GameSpaceStation.StationObjectInfoState.NEW_DESTROY && info.IsAbleToCancelDestroy) {
                            info.CancelDestroy();
                        } else if (info.IsAbleToDestroy) {
                            info.RequireDestroy();

                            if (FastConstruction) {
                                info.StartDestroy(false);
                                info.EndDestroy(false);
                            }
                        }
                    } else if (SelectableHolder.InspectedSelectedObject is GameSpaceStation.StationBlockInfo blockInfo) {
                        if (blockInfo.State == GameSpaceStation.StationBlockState.REQUIRE_DESTRUCTED) {
                            blockInfo.CancelDestroy();
                        } else if (blockInfo.IsAbleToDestroy) {
                            GameWindows.ConfirmToDestroy(blockInfo.Title, blockInfo.RequireDestroy);
                        }
                    }
                }
            }

            TryBuilding();
        }

        /// <summary>
        /// Builds a whole block joined to nearBlock in the given direction, using the block and
        /// variant held in the build state, which must be set.
        /// </summary>
        public void Build(GameSpaceStation.StationBlockInfo nearBlock, GameSpaceStation.StationBlockJoinToDirection direction) {
            var build = station.Get.BuildState.BuildBlock;
            var variantIndex = station.Get.BuildState.BuildBlockVariant;
            var variant = build.Variants[variantIndex];

            var gen = story.Get.Initial.StationGeneration;

            var position = station.Get.GetBuildPosition(new GameSpaceBuildRequest {
                block = build,
                variant = variantIndex,
                joinToBlock = nearBlock,
                direction = direction
            });

            // The reach is checked against the tech level. For a positive x the far end counts, so
            // x 3 with a pattern size of 4 reaches 6 and fails at level 5; for a negative x its
            // absolute value is used.
            if (gen.LevelLengthElement) {
                var level = tech.Get.FindElementValue(gen.LevelLengthElement);
                var absPos = position.x;

                if (absPos > 0) {
                    absPos += build.Variants[variantIndex].Pattern.Size - 1;
                } else if (absPos < 0) {
                    absPos = Mathf.Abs(absPos);
                }

                if (absPos > level) {
                    var requiredTech = tech.Get.FindTechByNotUnlockedElementValue(gen.LevelLengthElement);

                    GameWindows.ShowFailedAction("gm.station.engine.too.weak.what.msg".T(level.Bolded()), requiredTech);

                    return;
                }
            }

            // A lift block off column zero needs "Auxiliary Elevator" to be opened, and no lift
            // may sit above the tech's lift limit.
            if (build == gen.LiftBlock && gen.LiftBlockElement) {
                var liftLimit = tech.Get.FindElementValue(gen.LiftBlockElement);

                if (position.x != 0 && !universe.Get.IsOpenedElement("Auxiliary Elevator")) {
                    GameWindows.ShowFailedAction("gm.aux.elevator.failed.msg".T(), "Auxiliary Elevator");

                    return;
                }

                if (position.y > liftLimit) {
                    GameWindows.ShowFailedAction("gm.elevator.build.failed.msg".T(liftLimit.Bolded()));

                    return;
                }
            }

            var costs = GameCosts.Of(build, variant);

            // Payment happens here, before the block is added; a failed payment ends the call with
            // nothing built.
            if (GameCommands.Pay(costs).Invoke() == false) {
                return;
            }

            // noFee is set because the costs were already paid above.
            var added = station.Get.Build(new GameSpaceBuildRequest {
                block = build,
                variant = variantIndex,
                joinToBlock = nearBlock,
                direction = direction,
                atOnce = false,
                noFee = true
            });

            if (added != null) {
                if (costs.IsNotEmpty()) {
                    // A floating cost label appears at the new block, slides up and removes itself
                    // after 1.75 seconds.
                    HUDTextView.Create("BuildBlockCost").FromAll(costs, true).AutoDestroy(1.75f).SlideUp(2f).ShowAt(added.View.transform);
                }

                if (buildSound) {
                    buildSound.PlayOnce();
                }
            } else {
                // Nothing was built, so the payment made above is given back.
                if (protagonist) {
                    protagonist.Get.Earn(costs);
                }

                GameWindows.ShowFailedAction("gm.build.failed.msg".T());
            }
        }

        /// <summary>
        /// Moves the object to the given cell of blockInfo, then selects it at its new place.
        /// EndMove runs in finally, so pause and time-scale lock are released even if MoveObject
        /// throws, and in that case the exception propagates instead of a return.
        /// </summary>
        public bool Move(GameSpaceStation.StationBlockInfo blockInfo, GameSpaceStation.StationObjectInfo objectPrototype, Vector2Int viewPosition) {
            try {
                blockInfo.MoveObject(objectPrototype, viewPosition, objectPrototype.ViewPlaceKind);

                if (buildSound) {
                    buildSound.PlayOnce();
                }

                station.Get.BuildState = null;

                if (Dependency.TryGet<InteractiveObject2DSystem>(out var system)) {
                    system.Unselect();
                    system.Select(objectPrototype.View);
                }
            }
            finally {
                EndMove();
            }

            return true;
        }

        /// <summary>
        /// Ends a move: drops its cancel action, then releases the time scale and runs the unpause
        /// callback, even if unlocking throws.
        /// </summary>
        private void EndMove() {
            GameController.PopCancelAction("move-object");

            try {
                Deps.Universe.GetOrDefault?.UnlockTimeScale($"{nameof(GameStationBuildController)}");
            }
            finally {
                onEndMoveAction?.Invoke();
                onEndMoveAction = null;
            }
        }

        /// <summary>
        /// Places a new object at a cell. A stock object takes one item from the inventory and any
        /// other is paid from the protagonist's resources; false comes only when CanBuild fails or
        /// the resources fall short, and with no protagonist present the cost check and spending
        /// are skipped.
        /// </summary>
        public bool Build(GameSpaceStation.StationBlockInfo blockInfo, StoryStationObject buildObject, Vector2Int viewPosition) {
            if (station.Get.CanBuild(buildObject)) {
                if ( buildObject.Inventoriable ) {
                    Deps.Inventory.OnExists(it => it.Remove(buildObject , 1));
                } else {
                    GameResources costs = GameCosts.Of(buildObject);
                    
                    if ( costs.IsNotEmpty() ) {
                        if ( protagonist && !protagonist.Get.Resources.Has( costs , 1 ) ) {
                            return false;
                        }
                        if ( protagonist ) {
                            protagonist.Get.Spend( costs );
                        }
                    }
                }
                
                var added = blockInfo.AddObject(buildObject, viewPosition);

                // The added object is only marked as requiring construction here.
                added?.RequireBuild();

                // Construction finishes at once with FastConstruction, or when the builder object
                // is placed while no builder is in NORMAL state, so a station without a working
                // builder still gets one straight away.
                if ( FastConstruction || buildObject == builderStationObject && station.Get.AllObjects.Count( it => it.Type == builderStationObject && it.State == GameSpaceStation.StationObjectInfoState.NORMAL ) == 0 ) {
                    added?.StartBuild();
                    added?.EndBuild();
                }

                if (buildSound) {
                    buildSound.PlayOnce();
                }

                // True is returned once payment succeeds, even if AddObject returned null.
                return true;
            }

            return false;
        }
    }
}

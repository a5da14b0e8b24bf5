/*
 * Table hatch that gathers items lying over it and, in OUT mode, transfers them when it closes.
 * Toggle plays the sprite animation forward to open or reversed to close, sends an open or close
 * command to the table console, and plays a sound. The closed flag flips at once. The animation's
 * completion callback then re-applies sorting layers, performs any transfer and calls the caller's
 * callback. Open and Close toggle only when the state differs and otherwise call back immediately.
 * Exists and Current look the hatch up through Dependency.
 */
using System;
using System.Collections.Generic;
using App.BehaviourX.Table;
using Common;
using Common.DI;
using Common.Ext;
using Common.GFX;
using Common.Types;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using DG.Tweening;
using UnityEngine;

namespace App.View.Table {
    public class TableHatchView : AbstractComponent {
        public static bool Exists => Dependency.Exists<TableHatchView>();
        public static TableHatchView Current => Dependency.Get<TableHatchView>();

        /// <summary>
        /// Raised once per transferred item, after the item and its references have been
        /// transferred.
        /// </summary>
        public Action<TableItem> OnTransfer;

        /// <summary>
        /// Only OUT causes transfers on closing; in any other mode, closing only animates.
        /// </summary>
        private TableHatchMode mode;
        [SerializeField] private GameObject button;
        /// <summary>
        /// Starts closed and is flipped at the end of Toggle, before the animation finishes.
        /// </summary>
        private bool closed = true;

        [SerializeField] private Common.Audio.SFX openSFX;
        [SerializeField] private Common.Audio.SFX closeSFX;
        
        private readonly List<TableItem> items = new();
        private ProcedureSpriteAnimator animator;
        private Collider2D[] collider2Ds;

        public TableHatchMode Mode {
            get => mode;
            set => mode = value;
        }
        public bool IsClosed => closed;
        public bool IsOpened => closed == false;

        #region Unity

        protected override void Awake() {
            base.Awake();
            animator = GetComponent<ProcedureSpriteAnimator>();
        }

        #endregion

        public void Add(TableItem tableItem) {
            var position = transform.position;
            // Drops the item up to 0.35 units off the hatch centre on each axis and snaps it to
            // the pixel grid.
            position += new Vector3(GameRandom.Default.Range(-0.35f, 0.35f), GameRandom.Default.Range(-0.35f, 0.35f));
            tableItem.transform.position = position.SnapToPixel();

            tableItem.SendToFront();

            // Child sprites of the hatch use "Table.Items" while it is closed and "Table" while it
            // is open.
            GetComponentsInChildren<SpriteRenderer>().ForEach(spriteRenderer => { spriteRenderer.sortingLayerName = closed ? "Table.Items" : "Table"; });
        }
        
        public List<TableItem> GetItems() {
            // The 200-slot buffer is allocated once and reused. OverlapCollider fills at most that
            // many results per call, so further overlaps are not seen.
            collider2Ds ??= new Collider2D[200];
            var l = new List<TableItem>();

            var count = Physics2D.OverlapCollider(GetComponent<Collider2D>(), default(ContactFilter2D), collider2Ds);
            for (var i = 0; i < count; i++) {
                // Only overlapping objects that carry a TableItem marked Transferable are
                // returned.
                if (collider2Ds[i].TryGetComponent(out TableItem tableItem)) {
                    if (tableItem.Transferable) {
                        l.Add(tableItem);
                    }
                }
            }

            return l;
        }
        
        public void Toggle() {
            Toggle(null);
        }
        public void Toggle(Action onDone) {
            // Runs when the animation ends. By then closed already holds the new state, so after
            // opening the layer becomes "Table" and no transfer happens.
            Action onAnimated = () => {
                GetComponentsInChildren<SpriteRenderer>().ForEach(spriteRenderer => {
                    spriteRenderer.sortingLayerName = closed ? "Table.Items" : "Table";
                });

                // After a closing animation in OUT mode, each transferable item and each of its
                // references is transferred, and then OnTransfer fires for that item.
                if (closed) {
                    if (mode == global::App.View.Table.TableHatchMode.OUT) {
                        GetItems().ForEach(item => {
                            item.Transfer(true);
                            foreach (var reference in item.GetReferences()) {
                                reference.Transfer(true);
                            }
                            OnTransfer?.Invoke(item);
                        });
                    }
                }

                onDone?.Invoke();
            };

            if (closed) {
                if (TableConsoleView.Current) TableConsoleView.Current.Command("open", L18N.T("game.cabin.console.receiver.arg"));
                if (openSFX) openSFX.Play(gameObject);
                animator.Play(onAnimated);
            } else {
                if (TableConsoleView.Current) TableConsoleView.Current.Command("close", L18N.T("game.cabin.console.receiver.arg"));
                if (closeSFX) closeSFX.Play(gameObject);
                animator.PlayReversed(onAnimated); 

                // On closing, sprites move to "Table.Items" right away instead of waiting for the
                // reversed animation to end.
                GetComponentsInChildren<SpriteRenderer>().ForEach(spriteRenderer => {
                    spriteRenderer.sortingLayerName = "Table.Items";
                });
            }

            // Flipped before the animation completes, so IsClosed reports the target state while
            // the animation is still playing.
            closed = !closed;
        }

        /// <summary>
        /// When the hatch is already open, onDone runs immediately; otherwise it runs after the
        /// opening animation.
        /// </summary>
        public void Open(Action onDone = null) {
            if (closed) {
                Toggle(onDone);
            } else {
                onDone?.Invoke();
            }
        }

        public void Close() {
            Close(null);
        }

        public void Close(Action onDone) {
            if (!closed) {
                Toggle(onDone);
            } else {
                onDone?.Invoke();
            }
        }
    }
}

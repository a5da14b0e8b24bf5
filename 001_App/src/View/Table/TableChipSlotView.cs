/*
 * Holds at most one TableItem in a slot and moves it in and out with DOTween. InsertChip moves the
 * item onto the slot and logs an insert command on the table console. When that move ends, it
 * opens a console window beside the chip, and closing the window calls PullOutAction. PullOut
 * slides the chip left, drops the window and the link, and frees the slot only once its tween
 * finishes.
 */
using System;
using App.BehaviourX;
using App.BehaviourX.Table;
using Common;
using Common.Audio;
using DG.Tweening;
using UnityEngine;
using Common.Unity.Ext;
using Common.Types;

namespace App.View.Table {
    public class TableChipSlotView : MonoBehaviour {
        [SerializeField] private SFX insertSFX;
        [SerializeField] private SFX pullOutSFX;

        public TableItem InsertedChip => chip;

        private TableItem chip;
        private Vector2 chipSize;
        private TableDisplayWindow window;

        /// <summary>
        /// Stays set for the whole pull-out tween, so a second PullOut call returns false while the
        /// chip is still moving out.
        /// </summary>
        private bool pullOutInProgress;

        public void PullOutAction() {
            PullOut(null);
        }

        public bool PullOut(Action onDone = null) {
            if (chip == null) return false;
            if (this.pullOutInProgress) return false;
            pullOutInProgress = true;
            if (pullOutSFX)
                pullOutSFX.Play(this.gameObject);

            var toPos = chip.transform.position;
            // The target is two chip widths to the left; a chip 0.6 wide slides 1.2 units left.
            // chipSize is zero when the chip had no Collider2D, so such a chip does not move
            // sideways.
            toPos.x -= chipSize.x * 2;

            chip.SendToFront();

            chip.Take(chip.transform.position);

            if (window) {
                window.Close();
                window = null;
            }

            chip.LinkedChipSlot = null;
            // chip and chipSize are cleared only in OnComplete, so InsertChip keeps refusing a new
            // item until the move-out has finished.
            chip.transform.DOMove(toPos, 0.5f).OnComplete(() => {
                if (chip.TryGetComponent<Collider2D>(out var collider)) {
                    collider.enabled = true;
                }

                chip.Release(toPos);
                chip = null;
                chipSize = Vector2.zero;
                pullOutInProgress = false;
                if (window) {
                    window.Close();
                    window = null;
                }

                onDone?.Invoke();
            });
            return true;
        }

        public bool InsertChip(TableItem tableItem, Action onDone = null) {
            // Refuses while a chip is inserted or still being pulled out, since chip is cleared
            // only at the end of PullOut.
            if (chip) return false;
            if (insertSFX)
                insertSFX.Play(this.gameObject);

            chip = tableItem;
            tableItem.Locked = true;
            var toPos = transform.position;
            if (tableItem.TryGetComponent<Collider2D>(out var collider)) {
                chipSize = collider.bounds.size;
                // The target is shifted right by a sixth of the chip width. The collider stays off
                // while the chip is inserted, and PullOut turns it back on.
                toPos.x += chipSize.x / 6;
                collider.enabled = false;
            }

            if (tableItem.transform.TryFindDeepChild<Transform>("InsertPoint", out var insertPoint)) {
                // An optional InsertPoint child moves the target so that this point, not the
                // chip's pivot, lines up with the slot.
                toPos.x -= insertPoint.localPosition.x;
            }

            TableConsoleView.Current
                .CommandWithProgress("insert", L18N.T("game.table.item." + tableItem.Id.ToLower() + ".name"));

            chip.transform.DOMove(toPos.SnapToPixel(), 0.5f).OnComplete(() => {
                if (TableConsoleView.Exists) {
                    window = TableConsoleView.Current
                        .ShowWindow(tableItem, default);
                    if (window) {
                        window.AnimateIn(
                            (chip.transform.position - new Vector3(window.FullSize.x, -window.FullSize.y / 2, 0) -
                             new Vector3(chipSize.x, 0, -350)).SnapToPixel(),
                            () => {
                                TableConsoleView.Current.StopProgress();
                                TableConsoleView.Current.WriteLn($" {L18N.T("ok.")}");
                            }
                        );

                        // Closing the window ejects the chip through PullOutAction.
                        window.OnClose += PullOutAction;
                    }
                }

                tableItem.Locked = false;
                onDone?.Invoke();
            });
            tableItem.LinkedChipSlot = this;
            return true;
        }
    }
}

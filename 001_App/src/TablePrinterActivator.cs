/*
 * Starts and stops crafting through the current 3D printer view, handing it this object's crafting
 * setup. The caller's callback finishes each action, and it runs at once when no view exists.
 */
using System;
using App.BehaviourX.Table;
using Common;
using Common.View;
using UnityEngine;
using View;

namespace App {

  public class TablePrinterActivator: MonoBehaviour, global::View.Support.ITableItemActivator {

    [SerializeField]
    private TableItemCrafting tableItemCrafting;

    public void Deactivate(TableItem tableItem, Action onDone = null) {
      if (TablePrinter3DView.Exists) {
        var view = TablePrinter3DView.Current;
        // Clearing the craft handler first means a later craft no longer calls an earlier
        // Activate's onDone.
        view.OnCrafted = null;
        view.Hide(onDone);
      } else {
        onDone?.Invoke();
      }
    }

    public void Activate(TableItem tableItem, Action onDone = null) {
      if (TablePrinter3DView.Exists) {
        var view = TablePrinter3DView.Current;
        view.TableItemCrafting = tableItemCrafting;
        view.Activate();
        // onDone waits until the view reports a finished craft.
        view.OnCrafted = _ => {
          onDone?.Invoke();
        };
      } else {
        onDone?.Invoke();
      }
    }
  }
}

/*
 * Declares the hook a list item view implements so its list can hand it the item, the owning list
 * and the selection state.
 */
using Common.Ext;
using Common.Input;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Components;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Common.UX {
  public interface IListViewItemView {
    void SetListViewItem(ListView ctx, ListViewItem item, bool selected);
  }
}

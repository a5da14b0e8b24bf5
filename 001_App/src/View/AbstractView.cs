/*
 * Base for views that redraw from Data. Render runs on the first update where Data is non-null,
 * then again whenever Data differs from what was last rendered. RenderedData gives the last
 * rendered value, or default before the first.
 */
using Common.DI;
using Common.Ext;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Views;
using Common.View;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace App.View {
  public abstract class AbstractView<T>: AbstractComponent {

    public T Data { get; set; }
    public T RenderedData {
      get {
        if (viewData != null) {
          return viewData.Value;
        }
        return default;
      }
    }
    private ObservableValue<T> viewData;

    protected abstract void Render(T data);

    void Update() {
      if (viewData == null && Data != null) {
        viewData = new ObservableValue<T>(Data);
        Render(Data);
      } else {
        viewData?.IfNewValue(Data, Render);
      }
    }
  }
}

/*
 * Builds a two-level settings UI for a ColorSchema. The outer list has one item per variant group,
 * and each rendered item holds an inner ListView with one colour swatch per option. Picking a
 * swatch calls ColorSchema.Select. Watchers polled in Update copy outside changes to
 * SelectedVariants back into the inner lists. Assigning the property re-renders only when the
 * reference changes.
 */
using Common.GFX;
using Common.UX;
using Common.Unity.Views;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Common.View
{
  public class ColorSchemaSettingsView: MonoBehaviour
  {
    private ColorSchema colorSchema;
    public ColorSchema ColorSchema {
      get => colorSchema;
      set {
        if (colorSchema != value) {
          colorSchema = value;
          Render();
        }
      }
    }

    [SerializeField]
    private ListView options;

    private IntValueWatcher[] selectedWatchers;
    private ListView[] selectOptions;

    /// <summary>
    /// A null schema empties the outer list and stops the watchers in Update.
    /// </summary>
    private void Render() {
      if (ColorSchema == null) {
        options.Items = new ListViewItem[0];
        selectedWatchers = null;
        selectOptions = new ListView[0];
        return;
      }

      // Listeners are removed before being added so that re-rendering never stacks duplicate
      // handlers.
      options.OnRenderItem.RemoveAllListeners();
      options.OnRenderItem.AddListener((item, tr) => {
        if (item.Value is int iVariant) {
          ColorSchemaVariants variants = ColorSchema.Variants[iVariant];
          if (tr.TryGetComponent<ListView>(out var colorsListView)) {
            selectOptions[iVariant] = colorsListView;
            colorsListView.OnRenderItem.RemoveAllListeners();
            colorsListView.OnRenderItem.AddListener((subItem, subTr) => {
              if (subItem.Value is int iColor) {
                if(subTr.TryGetComponent<Image>(out var color)) {
                  // Each swatch shows the first colour in that option's Out list.
                  color.color = variants.Out[iColor].Out[0];
                }
              }
            });
            colorsListView.OnSelected.RemoveAllListeners();
            colorsListView.Items = Enumerable.Range(0, variants.Out.Count).Select(i => new ListViewItem($"{i}") {
              Value = i
            }).ToArray();
            colorsListView.SelectByIndex(ColorSchema.SelectedVariants[iVariant], false);
            // The selection listener is attached only after the stored selection has been applied
            // to the list.
            colorsListView.OnSelected.AddListener((subItem, subTr) => {
              ColorSchema.Select(iVariant, subItem.Value is int i ? i : 0);
            });
          }
        }
      });


      var items = new ListViewItem[colorSchema.Variants.Length];
      for (int i = 0; i < colorSchema.Variants.Length; i++) {
        items[i] = new ListViewItem(i.ToString()) {
          Value = i
        };
      }
      // Sized to the variant count before options.Items is set. The render callback stores each
      // inner list here by its variant index.
      selectOptions = new ListView[items.Length];
      options.Items = items;

      // Uses one watcher per entry of SelectedVariants. A watcher re-selects only lists that have
      // already been rendered into selectOptions.
      selectedWatchers = Enumerable.Range(0, colorSchema.SelectedVariants.Length).Select(i => IntValueWatcher.Create(() => {
        return colorSchema.SelectedVariants[i];
      }, (value, newValue) => {
        if (selectOptions[i] != null) { selectOptions[i].SelectByIndex(newValue, false); }
      }, true)).ToArray();
    }
    
    void Update() {
      if (selectedWatchers != null) {
        foreach (var watcher in selectedWatchers) {
          watcher.Update();
        }
      }
    }


  }
}

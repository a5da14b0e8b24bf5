/*
 * Keeps a set of highlight codes. After any change it clears every highlight in the registered
 * HighlightManager, then highlights each code after a 0.5 second timeout. A code leaves the set
 * when its element reports that it is done.
 */
using Common.DI;
using System.Collections.Generic;
using Utils = Common.Ext.Utils;

namespace Common.View {
  public class HighlightDirector {
    private readonly ISet<string> highlights = new HashSet<string>();
    public bool IsCleared => highlights.Count == 0;

    public void Clear() => SetHighlights(new string[0]);
    /// <summary>
    /// Replaces the whole set. A null argument leaves it empty, as Clear does.
    /// </summary>
    public void SetHighlights(IEnumerable<string> highlights) {
      this.highlights.Clear();
      if (highlights != null) {
        foreach (var code in highlights) {
          this.highlights.Add(code);
        }
      }
      Highlight();
    }
    public void Highlight() {
      Execution.RunSafe(() => {
        if (Dependency.TryGet<HighlightManager>(out var manager)) {
          manager.UnhighlightAll(0f);
          manager.StartCoroutine(
              Utils.SetTimeout(() => {
                foreach (var code in highlights) {
                  manager.HighlightByCode(code, (element) => {
                    highlights.Remove(element.Code);
                  }, true);
                }
              }, 0.5f)
          );
        }
      });
    }
    public bool HasHighlight(string name) => highlights.Contains(name);
  }
}

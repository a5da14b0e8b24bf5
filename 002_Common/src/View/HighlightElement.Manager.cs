namespace Common.View {
  public partial class HighlightElement {
    /// <summary>
    /// Joins the manager once it exists, so an element created before the manager is still found.
    /// </summary>
    private void TryAdd() {
      if (_added || !highlightManager.Try(out var manager)) return;
      manager.Add(this);
      _added = true;
    }
  }
}

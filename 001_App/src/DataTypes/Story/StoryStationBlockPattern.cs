/*
 * Describes one station block layout as an asset: sprites, background colours, size, caps flag, an
 * AI distance and several Grid regions measured in view cells (the whole view, ceiling, wall,
 * floor and corridor). GetPlaceGrid maps a placement kind to one of those regions. CanPlaced and
 * GetPlaceRow check and align an object's footprint against that region. GetRectFor turns an
 * object's cell position into a pixel rect, placed relative to the outside background sprite.
 */
using System.Collections.Generic;
using System.Linq;
using App.DataTypes.Story.StationObject;
using App.View.Space;
using Behaviour;
using Common.Types;
using UnityEngine;
using UnityEngine.Serialization;
using static App.DataTypes.Story.StationObject.Constants;
using Grid = Behaviour.Grid;

namespace App.DataTypes.Story {
  [CreateAssetMenu(fileName = "Block Pattern", menuName = "Story/Station Block Pattern", order = 22)]
  public class StoryStationBlockPattern : ScriptableObject {
    [SerializeField]
    private string title;

    [SerializeField]
    private SpaceStationBlockView prefab;

    [SerializeField]
    private Sprite background;

    [SerializeField]
    private Sprite outsideBackground;

    [SerializeField]
    private List<Color> backgroundColors;

    [SerializeField]
    private int size;

    [SerializeField]
    private bool withCaps = true;

    [SerializeField]
    private Grid viewGrid = Grid.one;

    [SerializeField]
    private Grid viewCelingGrid = Grid.one;

    [SerializeField]
    private Grid viewWallGrid = Grid.one;

    [SerializeField]
    private Grid viewFloorGrid = Grid.one;

    [SerializeField]
    private Grid viewCorridorGrid = Grid.one;

    [SerializeField]
    private int aiDistance = 1;

    /// <summary>
    /// Falls back to the asset name when title is null, empty or only whitespace, and passes the
    /// result through L18N.T.
    /// </summary>
    public string Title => L18N.T(string.IsNullOrWhiteSpace(title) ? name : title);
    public SpaceStationBlockView Prefab => prefab;
    public Sprite Background => background;
    public List<Color> BackgroundColors => backgroundColors;
    public Sprite OutsideBackground => outsideBackground;
    public Grid ViewGrid => viewGrid;
    public Grid ViewCelingGrid => viewCelingGrid;
    public Grid ViewWallGrid => viewWallGrid;
    public Grid ViewFloorGrid => viewFloorGrid;
    public Grid ViewCorridorGrid => viewCorridorGrid;
    public int AIDistance => aiDistance;
    public int Size => size;
    public bool WithCaps => withCaps;

    private void CalcViewGrids() {
      if (outsideBackground) {
        var size = outsideBackground.rect.size / VIEW_CELL_SIZE;
        viewGrid.columns = Mathf.CeilToInt(size.x);
        viewGrid.rows = Mathf.CeilToInt(size.y);

        viewCorridorGrid.columns = viewGrid.columns;
      }

      if (background) {
        var size = background.rect.size / VIEW_CELL_SIZE;
        viewCelingGrid.columns = Mathf.CeilToInt(size.x);
        viewCelingGrid.rows = Mathf.CeilToInt(size.y) - 1;
        viewCelingGrid.offset.x = (viewGrid.columns - viewCelingGrid.columns) / 2;

        viewWallGrid.columns = Mathf.CeilToInt(size.x);
        viewWallGrid.rows = Mathf.CeilToInt(size.y) - 2;
        viewWallGrid.offset.x = (viewGrid.columns - viewWallGrid.columns) / 2;

        viewFloorGrid.columns = Mathf.CeilToInt(size.x);
        viewFloorGrid.rows = Mathf.CeilToInt(size.y) - 1;
        viewFloorGrid.offset.x = (viewGrid.columns - viewFloorGrid.columns) / 2;

        viewCorridorGrid.rows = viewGrid.rows - viewFloorGrid.rows;
        viewCorridorGrid.offset.y = viewGrid.rows - viewCorridorGrid.rows;
      }
    }

    /// <summary>
    /// Floor objects sit against the region's bottom edge, so the row is offset plus height minus
    /// the object's rows. For example, offset.y 4, rows 3 and a 2-row object give 4 + 3 - 2 = 5.
    /// Ceiling objects take the region's top row. Every other kind returns null.
    /// </summary>
    public int? GetPlaceRow(StoryStationObject.PlaceKindVariant kind, Grid subGrid) {
      var placeGrid = GetPlaceGrid(kind);
      switch (kind) {
        case StoryStationObject.PlaceKindVariant.FLOOR:
          return placeGrid.offset.y + placeGrid.rows - subGrid.rows;
        case StoryStationObject.PlaceKindVariant.CEILING:
          return placeGrid.offset.y;
      }

      return null;
    }

    /// <summary>
    /// The footprint must lie wholly inside the region, where the start is inclusive and the end is
    /// exclusive. For example, with offset.x 2 and 6 columns, a 3-column object fits at x 5 (5 + 3
    /// = 8) but not at x 6.
    /// </summary>
    public bool CanPlaced(StoryStationObject.PlaceKindVariant kind, Vector2Int position, Grid subGrid) {
      var placeGrid = GetPlaceGrid(kind);
      if (position.x < placeGrid.offset.x) return false;
      if (position.y < placeGrid.offset.y) return false;
      if (position.x + subGrid.columns > placeGrid.offset.x + placeGrid.columns) return false;
      if (position.y + subGrid.rows > placeGrid.offset.y + placeGrid.rows) return false;

      switch (kind) {
        case StoryStationObject.PlaceKindVariant.FLOOR:
        case StoryStationObject.PlaceKindVariant.CORRIDOR:
          // Floor and corridor objects must end exactly on the region's bottom row, not merely fit
          // inside it.
          if (position.y + subGrid.rows != placeGrid.offset.y + placeGrid.rows) return false;
          break;
        case StoryStationObject.PlaceKindVariant.CEILING:
          // Ceiling objects must start exactly on the region's top row.
          if (position.y != placeGrid.offset.y) return false;
          break;
      }

      return true;
    }

    /// <summary>
    /// Kinds without their own region fall through to the whole view grid.
    /// </summary>
    public Grid GetPlaceGrid(StoryStationObject.PlaceKindVariant kind) {
      switch (kind) {
        case StoryStationObject.PlaceKindVariant.WALL:
          return viewWallGrid;
        case StoryStationObject.PlaceKindVariant.CEILING:
          return viewCelingGrid;
        case StoryStationObject.PlaceKindVariant.CORRIDOR:
          return viewCorridorGrid;
        case StoryStationObject.PlaceKindVariant.FLOOR:
          return viewFloorGrid;
      }

      return viewGrid;
    }

    /// <summary>
    /// The cell rect spans the object's ViewGrid footprint at viewPosition, scaled by
    /// VIEW_CELL_SIZE. When the object has a sprite, the sprite's pixel size is used to centre it
    /// horizontally and to drop it to the bottom of its cells.
    /// </summary>
    public Rect GetRectFor(StoryStationObject stationObject, Vector2Int viewPosition) {
      var cellRect = ViewGrid.GetRect(viewPosition, stationObject.ViewGrid, VIEW_CELL_SIZE);
      // Without a sprite, viewRect equals cellRect, so the centring and height terms below are
      // zero.
      var viewRect = stationObject.Sprite ? stationObject.Sprite.rect : cellRect;

      // Origin at the bottom-left
      cellRect.x += - (OutsideBackground ? OutsideBackground.pivot.x : 0f)
                    + ((cellRect.width - viewRect.width)) / 2; // to center if smaller than cell

      // As a worked example, a background 400 high, cell y 100, cell height 64, sprite height 48
      // and a cell height of 32 give 400 - 100 - 16 + 80 = 364.
      cellRect.y = (OutsideBackground ? OutsideBackground.rect.height : 0f) // from the top edge
                   - cellRect.y
                   - ((cellRect.height - viewRect.height))
                   + Mathf.RoundToInt(VIEW_CELL_SIZE.y * 2.5f); // add 2.5 rows of cells from bottom

      return cellRect;
    }
  }
}

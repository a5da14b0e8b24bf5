/*
 * Describes a grid by its column and row count plus a pixel offset, and converts it to pixel
 * sizes, rectangles and an overlay image. GetRect scales a cell position and a sub-grid's size by
 * the cell size, and GetRectInRect repositions that result against another rectangle. ToTexture
 * paints faint cell lines, and ToSprite wraps that texture in a sprite.
 */
using System;
using Common.Ext;
using Common.Unity.Ext;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace Behaviour {
  [Serializable]
  public struct Grid {
    public static readonly Grid one  = new Grid {
      columns = 1,
      rows    = 1,
    };
    public static readonly Grid zero = new Grid();

    [SerializeField] public int columns;
    [SerializeField] public int rows;

    /// <summary>
    /// Read by GetRect only from the sub-grid argument, shifting its rectangle by this many pixels.
    /// </summary>
    [Space, SerializeField] public Vector2Int offset;

    public Grid(int columns, int rows) : this() {
      this.columns = columns;
      this.rows = rows;
    }

    [Pure]
    public Vector2Int GetSize(Vector2Int cellSize) {
      return new Vector2Int(columns, rows) * cellSize;
    }

    [Pure]
    public Rect GetRect(Vector2Int position, Grid subGrid, Vector2Int cellSize) {
      var pixelPos = position * cellSize;
      var subGridSize = subGrid.GetSize(cellSize);
      var result = new Rect(
          pixelPos.x + subGrid.offset.x,
          pixelPos.y + subGrid.offset.y,
          subGridSize.x,
          subGridSize.y);
      return result;
    }

    [Pure]
    public Rect GetRectInRect(Rect insideRect, Vector2Int position, Grid subGrid, Vector2Int cellSize) {
      var result = GetRect(position, subGrid, cellSize);
      var heightDiff = result.height - insideRect.height;
      var widthDiff = result.width - insideRect.width;
      // A 32x32 result inside a 16x16 rectangle moves right by 8 and down by 16.
      result.x += widthDiff / 2f;
      result.y -= heightDiff;
      return result;
    }

    public Texture2D ToTexture(Vector2Int viewCellSize) {
      var pixelWidth = columns * viewCellSize.x;
      var pixelHeight = rows * viewCellSize.y;
      var texture = new Texture2D(pixelWidth, pixelHeight, TextureFormat.RGBA32, false) {
          filterMode = FilterMode.Point,
      };

      var pixels = new Color[pixelWidth * pixelHeight];
      for (var x = 0; x < pixelWidth; x++) {
        for (var y = 0; y < pixelHeight; y++) {
          var index = pixelWidth * y + x;

          // Pixels on multiples of the cell size become lines at 0.4 alpha, except in column 0 or
          // row 0, which stay transparent.
          if (x % viewCellSize.x == 0 || y % viewCellSize.y == 0) {
            if (x != 0 && y != 0) {
              pixels[index] = Color.white.WithAlpha(0.4f);
              continue;
            }
          }

          pixels[index] = Color.white.WithAlpha(0f);
        }
      }

      texture.SetPixels(pixels);
      // Apply uploads the pixels to the GPU.
      texture.Apply();

      return texture;
    }

    public Sprite ToSprite(
        Vector2Int viewCellSize,
        int pixelPerUnit = 16,
        Vector2 pivot = new Vector2()) {
      var texture = ToTexture(viewCellSize);

      var sprite = Sprite.Create(
          texture,
          new Rect(0, 0, texture.width, texture.height),
          pivot.RelativeToPixel().SnapToPixel().PixelToRelative(),
          pixelPerUnit);

      sprite.name = $"[Grid ({viewCellSize.x}, {viewCellSize.y})]";

      return sprite;
    }
  }
}

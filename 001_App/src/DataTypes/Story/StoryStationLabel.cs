/*
 * Station label asset holding a localised title and a sorting order; OnValidate fills an empty
 * title with a key built from the asset name.
 */
using System;
using Common.Types;
using UnityEngine;

namespace App.DataTypes.Story {
  [CreateAssetMenu(fileName = "Label", menuName = "Story/Station Label", order = 23)]
  public class StoryStationLabel : ScriptableObject {
    [SerializeField]
    private string title;

    [SerializeField]
    private int sortingOrder;

    /// <summary>
    /// Unlike OnValidate, a whitespace-only title counts as set here.
    /// </summary>
    public string Title => L18N.T(string.IsNullOrEmpty(title) ? name : title);
    public int SortingOrder => sortingOrder;

    private void OnValidate() {
      if (string.IsNullOrWhiteSpace(title)) {
        // For example, the name "Cargo Bay (A)" becomes "station.tag.cargo.bay.a".
        title = $"station.tag.{name.ToLowerInvariant().Replace(" ", ".").Replace("(","").Replace(")","")}";
      }
    }
  }
}

/*
 * Content-store asset for an encyclopedia category; Title is passed through L18N.T on every read,
 * while Icon and SortingOrder return their stored values.
 */
using Common.Types;
using UnityEngine;

namespace App.Game.Encyclopedia {
public class EncyclopediaCategory : ScriptableObject {
	private string title = null!;

	public string Title {
		get => L18N.T(this.title);
		set => this.title = value;
	}

	private string icon = null!;

	public string Icon {
		get => this.icon;
		set => this.icon = value;
	}

	private int sortingOrder;

	public int SortingOrder {
		get => this.sortingOrder;
		set => this.sortingOrder = value;
	}
}
}

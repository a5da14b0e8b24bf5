/*
 * Data assets for encyclopedia pages. An entry holds its category name, an optional availability
 * context, its main content and extra blocks. A block pairs a title with content and its own
 * context.
 */
using System;
using App.Game.Content;
using App.Game.Context;
using Common.Types;
using UnityEngine;

namespace App.Game.Encyclopedia {
public class EncyclopediaEntry : ScriptableObject {
	private bool lockable;

	/// <summary>
	/// When true, Encyclopedia.IsAvailable also requires the unlock value for this entry's name.
	/// </summary>
	public bool Lockable {
		get => this.lockable;
		set => this.lockable = value;
	}

	private string title = null!;

	public string Title {
		// The setter stores a key and the getter translates it on every read. GetEntries sorts by
		// this translated text.
		get => L18N.T(this.title);
		set => this.title = value;
	}

	private string icon = null!;

	public string Icon {
		get => this.icon;
		set => this.icon = value;
	}

	private GameContent content = null!;

	public GameContent Content {
		get => this.content;
		set => this.content = value;
	}

	private GameContext? context;

	public GameContext? Context {
		get => this.context;
		set => this.context = value;
	}

	private string category = null!;

	public string Category {
		get => this.category;
		set => this.category = value;
	}

	private EncyclopediaEntryBlock[] blocks = null!;

	public EncyclopediaEntryBlock[] Blocks {
		get => this.blocks;
		set => this.blocks = value;
	}

	private int sortingOrder;

	public int SortingOrder {
		get => this.sortingOrder;
		set => this.sortingOrder = value;
	}

	private string[] tags = null!;

	public string[] Tags {
		get => this.tags;
		set => this.tags = value;
	}
}

[Serializable]
public class EncyclopediaEntryBlock {
	[SerializeField] private GameContext context = null!;

	public GameContext Context {
		get => this.context;
		set => this.context = value;
	}

	[SerializeField] private string title = null!;

	/// <summary>
	/// Returned as stored, without translation, unlike the entry Title. Generated race blocks store
	/// localization keys here.
	/// </summary>
	public string Title {
		get => this.title;
		set => this.title = value;
	}

	[SerializeField] private GameContent content = null!;

	public GameContent Content {
		get => this.content;
		set => this.content = value;
	}
}
}

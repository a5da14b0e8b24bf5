/*
 * Manages the in-game encyclopedia. Entries come from the content store, plus generated entries
 * for visitor races and visible persona traits. Unlocking writes an enc@ universe value that
 * IsAvailable reads back for lockable entries. Navigation switches to the computer screen and
 * opens the entry in the wiki program's view. Category and entry lists are sorted views over the
 * content store, with available entries listed first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.DataTypes;
using App.DataTypes.Story;
using App.Game.Content;
using App.Game.Context;
using App.Systems;
using App.View.Encyclop;
using Common;
using Common.DI;
using Common.Types;
using Common.Unity.Ext;
using UnityEngine;

namespace App.Game.Encyclopedia {
public class Encyclopedia {
	/// <summary>
	/// Stores "1" under enc@ plus the entry name. Without a universe, nothing is recorded.
	/// </summary>
	public void Unlock(string entry) {
		Deps.Universe.OnExists(
			(GameUniverse instance) => {
				instance.SetValue($"enc@{entry}", "1");
			}
		);
	}

	public void Unlock(DataTypes.Trait.PersonaTrait trait) {
		Unlock($"Traits.{trait.GetName()}");
	}

	public void Navigate(DataTypes.Trait.PersonaTrait trait) {
		Navigate($"Traits.{trait.GetName()}");
	}

	public void Navigate(AlienRace race) {
		Navigate($"Races.{race.GetName()}");
	}

	public void Navigate(StoryResource resource) {
		Navigate($"Resources.{resource.GetName()}");
	}

	/// <summary>
	/// When already on the computer screen, Nav runs at once; otherwise it is passed as the
	/// callback for navigating there. Nav does nothing if the controller cannot be resolved, the
	/// wiki program does not launch, or no EncyclopediaView exists in it.
	/// </summary>
	public void Navigate(string entry) {
		if (Navigator.Current.CurrentScreen.Name == "computer") {
			Nav();
			return;
		}

		Navigator.Current.Navigate("computer", Nav);
		return;

		void Nav() {
			if (Dependency.TryGet(out GameInComputerController computer)) {
				GameInComputerProgram? program = computer.LaunchProgram("wiki");
				if (program == null) return;

				EncyclopediaView view = program.Content.GetComponentInChildren<EncyclopediaView>();
				if (view != null) {
					view.Navigate(entry);
				}
			}
		}
	}

	/// <summary>
	/// Stored categories and entries are loaded first, then the generated race and trait entries
	/// are added to the same store.
	/// </summary>
	public void Load() {
		var storage = Deps.ContentStore.Get;
		storage.LoadContents<EncyclopediaCategory>();
		storage.LoadContents<EncyclopediaEntry>();
		RefreshContents();
	}

	/// <summary>
	/// Only races whose species are visitors, and traits that are not hidden, get generated
	/// entries.
	/// </summary>
	public void RefreshContents() {
		var storyUniverse = Deps.StoryUniverse.Get;
		foreach (AlienRace race in storyUniverse.Races) {
			if (!race.Species.Data.IsVisitor) continue;
			this.AddRace(race);
		}

		foreach (DataTypes.Trait.PersonaTrait trait in storyUniverse.Traits) {
			if (trait.Hidden) continue;
			this.AddPersonaTrait(trait);
		}
	}

	/// <summary>
	/// The entry is lockable, so it stays unavailable until its enc@ value is set. Doubled braces
	/// in the interpolated string emit literal braces, so a trait named Brave yields the text
	/// {{trait=brave}}.
	/// </summary>
	public EncyclopediaEntry CreatePersonaTrait(DataTypes.Trait.PersonaTrait trait) {
		string name = $"Traits.{trait.name}";
		var entry = new EncyclopediaEntry {
			name = name,
			Title = trait.Title,
			Icon = $"trait@{trait.name}",
			Category = "Traits",
			Lockable = true,
			Content = new GameContent {
				Elements = new List<GameContentElement> {
					new GameContentElement {
						Text = $"{{{{trait={trait.name.ToLower()}}}}}"
					}
				}
			}
		};
		return entry;
	}

	private void AddPersonaTrait(DataTypes.Trait.PersonaTrait trait) {
		Deps.ContentStore.Get.LoadFromObject(CreatePersonaTrait(trait));
	}

	/// <summary>
	/// Race entries are not lockable; their availability comes from the context, which requires the
	/// race to be opened. The first block puts the race logo, recolored from black to white, before
	/// the localized inspect lines from GetTermSerial.
	/// </summary>
	public EncyclopediaEntry CreateForRace(AlienRace alienRace) {
		var name = $"Races.{alienRace.Name}";
		var entry = new EncyclopediaEntry {
			name = name,
			Title = alienRace.Species.PluralName,
			Icon = $"race@{alienRace.Name}",
			Category = "Races",
			Context = new GameContext {
				Race = new GameContextRace {
					Opened = new List<string> {
						alienRace.Name
					}
				}
			},
			Content = new GameContent {
				Elements = new List<GameContentElement> {
					new GameContentElement {
						Text = $"enc.races.{alienRace.Name.ToLower()}.description"
					},
					new GameContentElement {
						Text = " "
					},
					new GameContentElement {
						BeforeNewLine = "   ",
						Text = alienRace.ToRichText()
					}
				}
			},
			Blocks = new[] {
				new EncyclopediaEntryBlock {
					Title = "enc.inspect.block.title",
					Content = new GameContent {
						Elements = new List<GameContentElement> {
							new GameContentElement {
								Alignment = TextAnchor.MiddleLeft,
								Image = $"race-logo@{alienRace.Name.ToLower()}",
								ImageRecolor = new List<App.GFX.SpriteRecolorInOut> {
									new App.GFX.SpriteRecolorInOut {
										In = Color.black,
										Out = Color.white
									}
								},
								Text = "enc.races.inspect.race.logo"
							},
						}.Concat(
							L18N.GetTermSerial($"enc.races.{alienRace.Name.ToLower()}.inspect.block")
								.Select(
									it => new GameContentElement {
										Text = it
									}
								)
						).ToList()
					}
				},
				new EncyclopediaEntryBlock {
					Title = "enc.race.features.block.title",
					Content = new GameContent {
						Elements = L18N.GetTermSerial($"enc.race.{alienRace.Name.ToLower()}.features.block")
							.Select(
								it => new GameContentElement {
									Text = it
								}
							).ToList()
					}
				},
				new EncyclopediaEntryBlock {
					Title = "enc.race.trait.block.title",
					Content = new GameContent {
						Elements = new List<GameContentElement> {
							new GameContentElement {
								Text = $"{{{{race-trait={alienRace.Name.ToLower()}}}}}"
							},
						}
					}
				}
			},
		};
		return entry;
	}

	private void AddRace(AlienRace alienRace) {
		Deps.ContentStore.Get.LoadFromObject(CreateForRace(alienRace));
	}

	public EncyclopediaCategory[] Categories => Deps.ContentStore.Apply(
		it => it.FindAll<EncyclopediaCategory>()
			.OrderBy(cat => cat.SortingOrder)
			.ThenBy(cat => cat.Title)
			.ToArray(),
		Array.Empty<EncyclopediaCategory>()
	);

	/// <summary>
	/// The category match ignores case. Available entries sort first, then by SortingOrder, then by
	/// localized Title. An empty array is the Apply fallback.
	/// </summary>
	public EncyclopediaEntry[] GetEntries(EncyclopediaCategory category) => Deps.ContentStore.Apply(
		it => it.FindAll<EncyclopediaEntry>()
			.Where(entry => string.Equals(entry.Category, category.name, StringComparison.OrdinalIgnoreCase))
			.OrderBy(entry => IsAvailable(entry) ? 0 : 1)
			.ThenBy(entry => entry.SortingOrder)
			.ThenBy(entry => entry.Title)
			.ToArray(),
		Array.Empty<EncyclopediaEntry>()
	);

	/// <summary>
	/// Each category's entries go through GetEntries, so IsAvailable is evaluated for every entry
	/// on every call.
	/// </summary>
	public IDictionary<EncyclopediaCategory, EncyclopediaEntry[]> GetAll() {
		var table = new Dictionary<EncyclopediaCategory, EncyclopediaEntry[]>();
		foreach (EncyclopediaCategory cat in this.Categories) {
			EncyclopediaEntry[] entries = this.GetEntries(cat);
			table[cat] = entries;
		}

		return table;
	}

	/// <summary>
	/// Lockable entries need the enc@ value "1". With no universe, the Apply fallback of false
	/// skips that lock check. A null entry is unavailable, and an entry without a Context is
	/// otherwise available.
	/// </summary>
	public bool IsAvailable(EncyclopediaEntry entry) {
		if (entry != null && entry.Lockable && Deps.Universe.Apply(
			it => {
				string? value = it.GetValue<string>($"enc@{entry.name}");
				return value != "1";
			}, false)
		) return false;
		return entry != null && (entry.Context?.IsTrue() ?? true);
	}

	public EncyclopediaEntry GetByName(string nm) => Deps.ContentStore.Apply(it => it.Find<EncyclopediaEntry>(nm)!);
	public EncyclopediaCategory GetCategoryByName(string nm) => Deps.ContentStore.Apply(it => it.Find<EncyclopediaCategory>(nm)!);
}
}

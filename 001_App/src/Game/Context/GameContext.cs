/*
 * Evaluates a tree of game conditions: a GameContext first passes its own inherited checks, then
 * combines its child Conditions according to Logic. FromJson builds one from text and falls back
 * to a context that is never true when reading fails.
 */
using System;
using System.Collections.Generic;
using Common;
using Common.DI;

namespace App.Game.Context {
[Serializable]
public class GameContext : GameContextCondition {
	public List<GameContextCondition>       Conditions = new();
	public GameContextLogic Logic;

	public override bool IsTrue(object? source = null) {
		if (!base.IsTrue(source)) return false;
		if (this.Conditions != null) {
			// The inherited Not does not negate this combination. With an empty list, ALL gives
			// true, while ANY and NOT_ALL give false. A Logic value outside these three cases
			// throws.
			switch (this.Logic) {
				case GameContextLogic.ALL:
					foreach (GameContextCondition con in this.Conditions) {
						if (!con.IsTrue(source)) return false;
					}	
					return true;
				case GameContextLogic.ANY:
					foreach (GameContextCondition con in this.Conditions) {
						if (con.IsTrue(source)) return true;
					}	
					return false;
				case GameContextLogic.NOT_ALL:
					bool all = true;
					foreach (GameContextCondition con in this.Conditions) {
						if (!con.IsTrue(source)) {
							all = false;
							break;
						}
					}	
					return !all;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		return true;
	}

	public static GameContext FromJson(string json) {
		if (string.IsNullOrWhiteSpace(json)) return new GameContext();
		return Execution.ApplySafe(
			() => {
				return Deps.ContentStore.Apply(
					it => it.ReadJson<GameContext>(json),
					new GameContext {
						Never = true
					}
				);
			}, exception => {
				return new GameContext {
					Never = true
				};
			}
		);
	}
}
}

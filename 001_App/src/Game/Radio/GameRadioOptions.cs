/*
 * Builds buttons for radio dialogs. Each option's CustomAction runs the caller's callback and then
 * usually calls Disconnect on the context. Tech options disconnect only once the tech window
 * reports that research has started. TechsToResearch offers up to three techs drawn from the five
 * with the highest Importance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Game.Support;
using App.Game.Tech;
using App.Support;
using Common.Ext;
using Common.Types;
using Common.View;

namespace App.Game.Radio
{
	public static class GameRadioOptions
	{
		public static GameRadioSignalScriptOption OkayAndDisconnect(Action<GameRadioSignalScriptContext> action = null, GameRadioSignalScript script = null)
		{
			return new GameRadioSignalScriptOption
			{
				Text = L18N.T("radio.button.ok"),
				Script = script,
				CustomAction = delegate(GameRadioSignalScriptContext context)
				{
					action?.Invoke(context);

					// Disconnect is called only when no follow-up script is given; otherwise the
					// option just carries that script.
					if (script == null)
					{
						context.Disconnect();
					}
				}
			};
		}

		public static GameRadioSignalScriptOption GoToLab(Action action = null)
		{
			return new GameRadioSignalScriptOption
			{
				Icon = "blueprint-roll",
				Text = L18N.T("gm.go-to.lab.button"),
				CustomAction = delegate(GameRadioSignalScriptContext context)
				{
					action?.InvokeSafe();
					context.Disconnect();

					// Navigation to "lab" happens only when a Navigator exists in the scene;
					// Disconnect has already run either way.
					if (Common.SingletonPerScene<App.Systems.Navigator>.Exists)
					{
						Common.SingletonPerScene<App.Systems.Navigator>.Current.Navigate("lab");
					}
				}
			};
		}

		public static GameRadioSignalScriptOption Later(Action action = null)
		{
			return new GameRadioSignalScriptOption
			{
				Icon = "no-no-sign",
				Text = L18N.T("gm.later.button"),
				CustomAction = delegate(GameRadioSignalScriptContext context)
				{
					action?.InvokeSafe();
					context.Disconnect();
				}
			};
		}
		
		public static GameRadioSignalScriptOption Tech(GameTech tech, Action onResearch = null)
		{
			return new GameRadioSignalScriptOption
			{
				Icon = tech.Spec.Icon ? tech.Spec.Icon.name : null,
				Text = tech.Spec.Title,
				Cost = GameCosts.Of(tech),
				IsDecoratedCost = true,
				CustomAction = delegate(GameRadioSignalScriptContext context)
				{
					// The callback and Disconnect run only if the tech is researching when the
					// window returns a result; closing it without starting research leaves the
					// connection alone.
					Windows.ShowByTemplate("Tech", tech).OnResult(delegate
					{
						if (tech.IsResearching)
						{
							onResearch?.InvokeSafe();
							context.Disconnect();
						}
					});
				}
			};
		}
		
		public static GameRadioSignalScriptOption[] TechsToResearch(IEnumerable<GameTech> techs, Action<GameTech> onResearch = null)
		{
			// Randomized runs before the sort so that equal Importance values do not keep their
			// input order. The top five are then passed through Randomized again and three are
			// taken, so fewer techs give fewer options.
			return techs
				.Randomized()
				.OrderByDescending(delegate(GameTech tech)
				{
					return tech.Spec.Importance;
				})
				.Take(5)
				.Randomized()
				.Take(3)
				.Select(delegate(GameTech tech)
				{
					return Tech(tech, delegate
					{
						onResearch?.InvokeSafe(tech);
					});
				})
				.ToArray();
		}
	}
}

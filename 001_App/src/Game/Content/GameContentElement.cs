/*
 * Serializable data for one content element: aligned text, an image with optional sprite recolors,
 * an attached context, a game action or callback, and a resource cost.
 */
using System;
using System.Collections.Generic;
using App.BehaviourX;
using App.Game.Act;
using App.Game.Context;
using App.GFX;

namespace App.Game.Content
{
	[System.Serializable]
	public class GameContentElement
	{
		public UnityEngine.TextAnchor Alignment;
		public string Flags;
		public string Text;
		public string BeforeNewLine;
		public string Image;
		public GameContext Context;
		public int Spacing = 2;
		public GameAction Action;
		public Action CustomAction;
		public GameResources Cost;
		public List<SpriteRecolorInOut> ImageRecolor;
	}
}

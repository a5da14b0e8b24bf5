/*
 * Serializable list of content elements plus a spacing value; ToString returns the first element
 * Text that is not blank, or an empty string if there is none.
 */
using System.Collections.Generic;
using App.Game.Context;

namespace App.Game.Content
{
	[System.Serializable]
	public class GameContent
	{
		public List<GameContentElement> Elements = new List<GameContentElement>();
		public int Spacing;

		public override string ToString()
		{
			if (Elements != null)
			{
				foreach (var element in Elements)
				{
					if (!string.IsNullOrWhiteSpace(element.Text))
					{
						return element.Text;
					}
				}
			}

			return "";
		}
	}
}

/*
 * A body part with front and regular sprites, a female weight that defaults to 0.5, and a
 * space-separated argument string that is either split into lowercase tokens or searched for one
 * name.
 */
using System;
using System.Linq;
using UnityEngine;

namespace DataTypes
{
	[Serializable]
	public class AlienRaceBodyPart
	{
		[SerializeField] string args;
		[SerializeField] private float female = 0.5f;
		[SerializeField] Sprite sprite;
		[SerializeField] Sprite frontSprite;

		public Sprite Sprite => sprite;
		public Sprite FrontSprite => frontSprite;

		/// <summary>
		/// Empty entries are kept, so "Arm  Left" gives ["arm", "", "left"].
		/// </summary>
		public string [] Args => args.ToLower().Split(' ', StringSplitOptions.None).Select((s) => s.Trim()).ToArray();
		public bool HasArg(string name)
		{
			if (args is null) return false;
			var str = args.ToLower();
			name = name.ToLower();
			// Matches whole words only, ignoring case: for "big arm", "arm" matches through
			// EndsWith, but "ar" matches none of the four tests.
			return str == name || str.StartsWith(name + " ") || str.Contains(" " + name + " ") || str.EndsWith(" " + name);
		}
		
		public float Female => female;
	}
}

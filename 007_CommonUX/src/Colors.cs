/*
 * Shared UI colors, such as LightGray, which lies a quarter of the way from gray toward white.
 */
using UnityEngine;

namespace Common.UX {
	public static class Colors {
		public static readonly Color LightGray = Color.Lerp(Color.gray, Color.white, 0.25f);
	}
}

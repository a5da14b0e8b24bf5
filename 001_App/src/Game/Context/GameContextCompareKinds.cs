/*
 * Comparison helpers that apply a compare kind to a current value and a reference value, in that
 * order, so GT means now > other.
 */
using System;

namespace App.Game.Context {
public static class GameContextCompareKinds {
	/// <summary>
	/// Any kind not listed falls back to equality; NOT_EQ is its negation; LE means strictly less.
	/// </summary>
	public static bool IsTrueForInteger(GameContextCompareKind kind, int now, int other) => kind switch {
		GameContextCompareKind.GT    => now > other,
		GameContextCompareKind.GT_EQ => now >= other,
		GameContextCompareKind.LE    => now < other,
		GameContextCompareKind.LE_EQ => now <= other,
		GameContextCompareKind.EQ    => now == other,
		GameContextCompareKind.NOT_EQ => now != other,
		_                            => now == other
	};

	/// <summary>
	/// Only the equality kinds use a tolerance: values closer than 0.00001 count as equal, so
	/// 1.000005 equals 1.0. The ordering kinds compare exactly.
	/// </summary>
	public static bool IsTrueForFloat(GameContextCompareKind kind, float now, float other) => kind switch {
		GameContextCompareKind.GT    => now > other,
		GameContextCompareKind.GT_EQ => now >= other,
		GameContextCompareKind.LE    => now < other,
		GameContextCompareKind.LE_EQ => now <= other,
		GameContextCompareKind.EQ    => Math.Abs(now - other) < 0.00001f // NOTE: Magic constant
		,
		GameContextCompareKind.NOT_EQ => Math.Abs(now - other) >= 0.00001f,
		_ => Math.Abs(now - other) < 0.00001f
	};
}
}

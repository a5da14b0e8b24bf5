/*
 * Priority levels whose numeric value rises from 0 to 256 as the named priority falls.
 */
namespace Common.Audio {
	public enum DmAudioSourcePriority {
		Required = 0,
		VeryHigh = 32,
		High = 64,
		Medium = 128,
		Low = 192,
		VeryLow = 256
	}
}

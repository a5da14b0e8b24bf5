/*
 * Options for one play call, where nullable fields tell an unset value from a given one;
 * VoicePlayer fills only Context, Pitch and Effect3d.
 */
using System;
using UnityEngine;

namespace Common.Audio {
	public struct DmPlayRequest {
		public GameObject Context;
		public string ContextTag;
		public float Delay;
		public int? Pitch;
		public bool WithoutAutoDelay;
		public bool Effect3d;
		public float? Effect3dLevel;
		public float? MinDistance;
		public float? MaxDistance;
		public bool? Loop;
		public bool Cache;
		public DmAudioSourcePriority? Priority;
		public Action<DmAudioSource> OnPlayed;
	}
}

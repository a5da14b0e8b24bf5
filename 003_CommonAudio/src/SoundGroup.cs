/*
 * Categories a sound or voice can be routed to; VoicePlayer picks one per clip.
 */
using System;
using Common.Ext;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Common.Audio {
	public enum SoundGroup {
		EFFECT, UI, MUSIC, SPEECH, SPEECH_ALT, Short
	}
}

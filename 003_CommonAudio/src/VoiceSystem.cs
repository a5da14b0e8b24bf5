/*
 * Creates VoicePlayers, keeps them keyed by a new GUID string each, and removes and disposes them
 * on request. Duplicate builds a fresh player from the same Voice, hash and 3D flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Common.Audio
{
	public class VoiceSystem : MonoBehaviour
	{
		private readonly IDictionary<string, VoicePlayer> voicePlayers = new Dictionary<string, VoicePlayer>(); 

		public VoicePlayer Create(Voice voice, int? hash = null, Transform parent = null)
		{
			var uid = Guid.NewGuid().ToString();
			return voicePlayers[uid] = new VoicePlayer(uid, voice, hash, parent);
		}
		
		public void Dispose(VoicePlayer player)
		{
			voicePlayers.Remove(player.Uid);
			player.Dispose();
		}

		public VoicePlayer Duplicate(VoicePlayer voicePlayer, Transform parent = null) {
			if (voicePlayer == null) {
				return null;
			}
			// Passing the same hash makes the copy use the same clip index; with no hash the copy
			// picks its own random clip.
			var res = Create(voicePlayer.Voice, voicePlayer.Hash, parent);
			res.Effect3d = voicePlayer.Effect3d;
			return res;
		}
	}
}

/*
 * Simulates talking by replaying one of a Voice's clips in timed parts through a private SFX asset
 * on its own context GameObject. Talk starts a chain in which TalkPart plays the clip, subtracts a
 * random part length from the remaining duration and schedules itself again through a coroutine on
 * the current audio source. The chain ends when the duration runs out, ShutUp clears the talking
 * flag, or the source's GameObject is inactive. Pause state is shared with TalkPart, so parts
 * started while paused begin paused. Dispose destroys the SFX asset and the context object.
 */
using System;
using Common.Ext;
using UnityEngine;
using Utils = Common.Ext.Utils;

namespace Common.Audio
{
	public class VoicePlayer
	{
		private readonly string uid;
		public string Uid => uid;

		private readonly Voice voice;
		public Voice Voice => voice;

		private SFX sfx;
		private readonly GameObject context;
		private bool _disposed;

		private DmAudioSource _audioSource;

		private bool _talking;
		public bool IsTalking => _talking;

		private float? _duration;
		private int clipIndex;
		private int _talkId;

		private bool effect3d;
		public bool Effect3d { get => effect3d; set => effect3d = value; }

		public SoundGroup? SoundGroup { get; set; }
		
		private bool _withPauses;
		private bool _pause;

		private readonly int? hash;
		public int? Hash => hash;

		public VoicePlayer(string uid, Voice voice, int? hash = null, Transform parent = null)
		{
			if (voice == null) {
				throw new ArgumentNullException(nameof(voice));
			}
			if (voice.Clips.Length == 0) {
				throw new Exception("Voice doesn't have any clips");
			}

			this.uid = uid;
			this.voice = voice;
			this.hash = hash;

			sfx = ScriptableObject.CreateInstance<SFX>();
			sfx.Volume = voice.Volume;
			sfx.DefaultPriority = voice.DefaultPriority;

			context = new GameObject("[VoicePlayer " + voice.name + "]");
			if (parent != null) {
				context.transform.parent = parent;
				context.transform.localPosition = Vector3.zero;
			}

			if (hash.HasValue) {
				// A hash picks the clip deterministically, e.g. hash -7 with 3 clips gives index
				// 1; without a hash the choice is random but fixed for this player.
				clipIndex = Math.Abs(hash.Value) % voice.Clips.Length;
			} else {
				clipIndex = UnityEngine.Random.Range(0, voice.Clips.Length);
			}
		}

		public void Talk(float? duration = null, bool withPauses = false)
		{
			if (_disposed) {
				return;
			}

			_talking = true;
			// Bumping the id makes timeouts still pending from an earlier Talk call do nothing, so
			// only the newest chain continues.
			_talkId++;
			_duration = duration;
			_withPauses = withPauses; // random pauses

			TalkPart();
		}

		public void Pause()
		{
			if (_audioSource) {
				_audioSource.Pause();
			}
			_pause = true;
		}
		public void UnPause()
		{
			if (_audioSource) {
				_audioSource.UnPause();
			}
			_pause = false;
		}

		private void TalkPart()
		{
			if (_disposed || !_talking) {
				return;
			}

			if (voice == null || voice.Clips == null || voice.Clips.Length == 0) {
				return;
			}

			// Remaining duration is used up, so the chain ends here.
			if (_duration != null && _duration <= 0) {
				_talking = false;
				return;
			}

			if (_audioSource != null) {
				_audioSource.Stop();
			}
			
			AudioClip clip;
			// an attempt to always speak the same fragments
			clip = voice.Clips[clipIndex];

			sfx.Clip = clip;
			sfx.Group = SoundGroup ?? voice.Group;
			sfx.DefaultPriority = voice.DefaultPriority;

			// The integer overload excludes its upper bound, so adding 1 makes MaxPitch reachable,
			// e.g. 0 and 2 give 0, 1 or 2.
			var pitch = UnityEngine.Random.Range(voice.MinPitch, voice.MaxPitch + 1);
			// With pauses, after the first part there is a one in two chance of not replaying; the
			// source was stopped above, so that part is silent.
			if (_withPauses == false || _audioSource == null || UnityEngine.Random.Range(0, 2) == 0) {
				_audioSource = sfx.Play(new DmPlayRequest {
					Context = context,
					Pitch = pitch,
					Effect3d = effect3d,
				});
				if (_pause) {
					_audioSource.Pause();
				}
			}

			if (_talking) {
				var talkPartLenght = UnityEngine.Random.Range(voice.MinTalkPartLenght, voice.MaxTalkPartLenght);
				// Time spent paused is not charged against the duration.
				if (_duration != null && !_pause) {
					_duration -= talkPartLenght;
				}
				var gameObject = _audioSource.gameObject;
				// Coroutines can only run on an active object, so an inactive source ends the
				// talking instead.
				if (gameObject != null && gameObject.activeInHierarchy && gameObject.activeSelf) {
					var talkId = _talkId;
					_audioSource.StartCoroutine(Utils.SetTimeout(() => { if (talkId == _talkId) TalkPart(); }, talkPartLenght));
				} else {
					ShutUp();
				}
			}
		}

		public void ShutUp()
		{
			if (_disposed) {
				return;
			}

			_talking = false;
			if (_audioSource) {
				_audioSource.Stop();
			}
		}

		public void Dispose()
		{
			if (!_disposed) {
				_disposed = true;
				ShutUp();
				if (sfx) {
					UnityEngine.Object.DestroyImmediate(sfx);
				}
				UnityEngine.Object.DestroyImmediate(context);
			}
		}
	}
}

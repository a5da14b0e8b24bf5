/*
 * Plays background music through a child audio source, one non-looping track at a time, taken from
 * a shuffled playlist. While nothing is playing, Update counts musicTimeLeft down. When it reaches
 * zero, NextPlay moves to the next playlist entry. The playlist is reshuffled once every entry has
 * been used. Each new track draws a fresh pause length from FindPauseTimeOptions. A watcher on the
 * saved playback-frequency option pauses or resumes the player and redraws that pause whenever the
 * option changes.
 */
using System.Collections.Generic;
using System.Linq;
using App.DataTypes.Story;
using Common;
using Common.Audio;
using Common.DI;
using Common.Ext;
using Common.Unity;
using Common.Unity.Views;
using UnityEngine;

namespace App.Game
{
    public static class GameMusicOptions
    {
        /// <summary>
        /// Persisted under its own pref key, and defaults to ALWAYS when nothing has been saved.
        /// </summary>
        public static readonly OptionPref<GameMusicPlaybackFrequency> PlaybackFrequency =
            new OptionPref<GameMusicPlaybackFrequency>("MusicV3.PlaybackFrequency", GameMusicPlaybackFrequency.ALWAYS);
    }

    public partial class GameMusicController : MonoBehaviour
    {
        [SerializeField] SFX startupMusic;
        [SerializeField] SFX[] musics;
        [SerializeField] bool startWithMusic;
        /// <summary>
        /// Seconds of silence left before the next track starts; Update only decreases it while the
        /// player reports not playing.
        /// </summary>
        float musicTimeLeft;

        DmAudioSource musicPlayer;
        /// <summary>
        /// Uses the story's startup music when a story is present, otherwise the serialized
        /// startupMusic.
        /// </summary>
        SFX realStartupMusic => Deps.Story.Apply(it => it.StartupMusic, startupMusic);
        ObservableValue<GameMusicPlaybackFrequency> musicPlaybackFrequencyWatcher;

        void Awake()
        {
            // The callback fires when the saved option changes. NEVER pauses the current track.
            // Any other value resumes it. Either way a new pause length is drawn; NEVER has none,
            // so nothing more plays.
            musicPlaybackFrequencyWatcher = ObservableValue<GameMusicPlaybackFrequency>.Create(
                () => GameMusicOptions.PlaybackFrequency.Value,
                value =>
                {
                    if (value == GameMusicPlaybackFrequency.NEVER)
                    {
                        StopMusic();
                    }
                    else
                    {
                        ResumeMusic();
                    }
                    DetermineMusicTimeLeft();
                });

            // Parenting the player under this transform keeps it alive exactly as long as the
            // controller. With Loop off, IsPlaying drops at the end of a track, which lets Update
            // start the pause countdown.
            var go = new GameObject("[Music Player]");
            go.transform.parent = transform;
            musicPlayer = go.AddComponent<DmAudioSource>();
            musicPlayer.Loop = false;
            musicPlayer.PlayOnAwake = false;
        }

        readonly List<SFX> nowPlaylist = new List<SFX>();
        /// <summary>
        /// -1 means no entry of the current playlist has been played yet, so the first increment in
        /// NextPlay lands on index 0.
        /// </summary>
        int nowPlaylistTrack = -1;

        void CreatePlaylist()
        {
            // The first build leaves out the startup music; later rebuilds shuffle every entry of
            // musics, the startup music included.
            if (nowPlaylist.Count == 0)
            {
                musics.Randomized()
                      .Where(it => it != realStartupMusic)
                      .ForEach(it => nowPlaylist.Add(it));
            }
            else
            {
                // NextPlay only rebuilds after the last entry was used, so the list's last element
                // is the track that just played.
                var lastPlayedTrack = nowPlaylist.LastOrDefault();
                nowPlaylist.Clear();
                musics.Randomized().ForEach(it => nowPlaylist.Add(it));

                // Keeps the same track from playing twice in a row: if the old list ended on C and
                // the shuffle gives [C, A, B], the list becomes [A, B, C].
                if (nowPlaylist.Count > 0 && lastPlayedTrack != null && nowPlaylist[0] == lastPlayedTrack)
                {
                    nowPlaylist.RemoveAt(0);
                    nowPlaylist.Add(lastPlayedTrack);
                }
            }

            nowPlaylistTrack = -1;
        }

        void StopMusic()
        {
            if (musicPlayer)
            {
                musicPlayer.Pause();
            }
        }

        void ResumeMusic()
        {
            if (musicPlayer)
            {
                musicPlayer.UnPause();
            }
        }

        void NextPlay()
        {
            // With three tracks, index 2 triggers a rebuild and the increment moves to 0. If
            // musics is empty, every call rebuilds to an empty list, the index becomes 0, and the
            // bounds check below plays nothing.
            if (nowPlaylist == null || nowPlaylistTrack >= nowPlaylist.Count - 1)
            {
                CreatePlaylist();
            }

            nowPlaylistTrack++;
            if (nowPlaylist != null && nowPlaylistTrack < nowPlaylist.Count)
            {
                var music = nowPlaylist[nowPlaylistTrack];
                NextPlay(music);
            }
        }

        void NextPlay(SFX sfx)
        {
            Debug.Log("Play music: " + sfx.name);
            musicPlayer.SetSFX(sfx);
            musicPlayer.Play();
            // The pause is drawn when a track starts but only counts down after it ends, because
            // Update returns early while playing.
            DetermineMusicTimeLeft();
        }

        void DetermineMusicTimeLeft()
        {
            var pauseOptions = FindPauseTimeOptions();
            if (pauseOptions == null || pauseOptions.Length == 0)
            {
                // With no options the countdown never reaches zero in practice, so no further
                // track starts on its own.
                musicTimeLeft = float.MaxValue;
            }
            else
            {
                musicTimeLeft = GameRandom.Default.OneOf(pauseOptions);
            }
        }

        void Update()
        {
            // Polled every frame so a change to the option is noticed even while a track is
            // playing.
            musicPlaybackFrequencyWatcher?.Update();
            if (musicPlayer.IsPlaying)
            {
                return;
            }

            musicTimeLeft -= Time.deltaTime;
            if (musicTimeLeft <= 0f)
            {
                NextPlay();
            }
        }
    }
}

/*
 * Editor-created asset that holds two Voice references, one general and one for use on the
 * station, exposed read-only.
 */
using Common.Audio;
using UnityEngine;

namespace App.DataTypes
{
    [CreateAssetMenu(
        fileName = "Language",
        menuName = "Alien Race/Language",
        order = 31
    )]
    public class AlienRaceLanguage : ScriptableObject
    {
        [SerializeField] private Voice voice;
        [SerializeField] private Voice voiceOnStation;

        public Voice Voice => voice;
        public Voice VoiceOnStation => voiceOnStation;
    }
}

/*
 * Holds inspector-assigned icon sprites and exposes some of them through properties, which Get
 * looks up by name at runtime.
 */
using System;
using UnityEngine;

namespace App.Game
{
    public class GameIcons: MonoBehaviour
    {
        [SerializeField] private Sprite success;
        [SerializeField] private Sprite fail;
        [SerializeField] private Sprite positive;
        [SerializeField] private Sprite negative;
        [SerializeField] private Sprite picked;
        [SerializeField] private Sprite technology;
        [SerializeField] private Sprite goalBuild;
        [SerializeField] private Sprite goalRepair;
        [SerializeField] private Sprite goalDestroy;
        [SerializeField] private Sprite goalSleep;
        [SerializeField] private Sprite goalClean;
        [SerializeField] private Sprite goalFailedResult;
        [SerializeField] private Sprite stateBroken;
        
        [SerializeField] private Sprite thinkingTalk;
        [SerializeField] private Sprite email;
        
        
        public Sprite Success => success;

        public Sprite Fail => fail;

        public Sprite GoalBuild => goalBuild;

        public Sprite GoalRepair => goalRepair;

        public Sprite GoalDestroy => goalDestroy;

        public Sprite GoalSleep => goalSleep;

        public Sprite GoalFailedResult => goalFailedResult;

        public Sprite StateBroken => stateBroken;

        public Sprite Get(string code) {
            if (string.IsNullOrEmpty(code)) return null;

            // Only the first letter is upper-cased to match property names, so "goalBuild"
            // resolves to GoalBuild, and a code that is already capitalized passes unchanged.
            code = char.ToUpper(code[0]) + code.Substring(1);

            // The lookup uses reflection, is case-sensitive and only sees properties. A sprite
            // with no property, such as email or positive, returns null just as an unknown code
            // does.
            var prop = GetType().GetProperty(code);
            if (prop == null) return null;

            return (Sprite) prop.GetValue(this);
        }
    }
}

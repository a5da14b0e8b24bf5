/*
 * Serializable sex entry: a one-character code that defaults to 'X', a display name and a
 * MinFemale value. ToString returns the name, which is null until set.
 */
using System;
using UnityEngine;

namespace App.DataTypes.Alien
{
    [Serializable]
    public class AlienSpeciesSex
    {
        [SerializeField] char code = 'X';
        [SerializeField] string name;
        [SerializeField] float minFemale;

        public char Code
        {
            get => code;
            set => code = value;
        }

        public string Name
        {
            get => name;
            set => name = value;
        }

        public float MinFemale
        {
            get => minFemale;
            set => minFemale = value;
        }

        public override string ToString() => name;
    }
}

/*
 * Serializable symbol string and length, defaulting to the ten digit characters and 6.
 */
using System;
using UnityEngine;

namespace App.DataTypes.Alien
{
    [Serializable]
    public class AlienSpeciesDna
    {
        [SerializeField] string symbols = "1234567890";
        [SerializeField] int length = 6;

        public string Symbols
        {
            get => symbols;
            set => symbols = value;
        }

        public int Length
        {
            get => length;
            set => length = value;
        }
    }
}

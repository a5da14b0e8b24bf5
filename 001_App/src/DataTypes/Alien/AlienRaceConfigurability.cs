/*
 * Holds one serialized flag per appearance part, and the race counts as configurable exactly when
 * its skin flag is set.
 */
using System;
using UnityEngine;
namespace App.DataTypes.Alien
{
    [Serializable]
    public class AlienRaceConfigurability
    {
        [SerializeField]
        private bool skin = false;

        public bool Skin { get => this.skin; set => this.skin = value; }

        public bool IsConfigurable()
        {
            return this.skin;
        }
    }
}

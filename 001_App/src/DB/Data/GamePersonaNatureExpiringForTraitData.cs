/*
 * Serializable pairing of one trait with a countdown, kept in
 * GamePersonaNatureData.ExpiringForTraits.
 */
using System;
using App.DataTypes.Trait;

namespace App.DB.Data {

    [Serializable]
    public class GamePersonaNatureExpiringForTraitData {
        public PersonaTrait Trait;
        /// <summary>
        /// Minutes left.
        /// </summary>
        public int Expiring;
    }
}

/*
 * A serializable key and value string pair, set in the inspector and read through getters.
 */
using System;
using UnityEngine;

namespace DataTypes
{
    [Serializable] public class AlienRaceBodyOption
    {
        [SerializeField] private string key;
        public string Key => key;
        
        [SerializeField] private string value;
        public string Value => value;
    }
}

using System;
using UnityEngine;

namespace App.Game
{
    /// <summary>
    /// One facet of a serialized integer dice: the value and its weight.
    /// </summary>
    [Serializable]
    public class GameIntDiceFacetSetup
    {
        [SerializeField] private int value;
        [SerializeField] private int weight = 1;

        public int Value => value;
        public int Weight => weight;

        public GameIntDiceFacetSetup(int value, int weight)
        {
            this.value = value;
            this.weight = weight;
        }
    }
}

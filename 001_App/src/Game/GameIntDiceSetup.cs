using System;
using Common;
using UnityEngine;

namespace App.Game
{
    /// <summary>
    /// A weighted integer dice that can be edited in an asset; each roll goes through GameDice, so
    /// a value comes up with odds weight / sum of weights, and an empty setup rolls 0.
    /// </summary>
    [Serializable]
    public class GameIntDiceSetup
    {
        [SerializeField] private GameIntDiceFacetSetup[] facets = Array.Empty<GameIntDiceFacetSetup>();

        public GameIntDiceSetup(params GameIntDiceFacetSetup[] facets)
        {
            this.facets = facets ?? Array.Empty<GameIntDiceFacetSetup>();
        }

        public int Roll()
        {
            var dice = new GameDice<int>();
            foreach (var facet in facets)
            {
                if (facet != null) dice.Facet(facet.Value, facet.Weight);
            }

            return dice.Roll();
        }
    }
}

/*
 * Resolves race expressions: the term names an alien race, and the type picks its rich text, its
 * title or one trait; an unknown name or type gives null.
 */
using App.DataTypes;
using Common.View.Parser;
using UnityEngine;
using System.Linq;

namespace App.View.Parser
{
    [CreateAssetMenu(menuName = "Common/View/Parser/RaceExpressionParserValue", fileName = "RaceExpressionParserValue")]
    public class RaceExpressionParserValue : AbstractExpressionParserValue
    {
        public override string Parse(string type, string term)
        {
            var race = AlienRace.ByName(term);
            if (race == null) return null;

            switch (type)
            {
                case "race": return race.ToRichText();
                case "race-trait":

                    // Only a trait that is both Always and Hidden qualifies, and the first such
                    // trait is used; if none exists, null is returned.
                    var trait = race.Species.Nature.Traits.FirstOrDefault(it => it.Always && it.Hidden);

                    return trait?.ToRichText();

                case "race-title": return race.Title;
            }

            return null;
        }
    }
}

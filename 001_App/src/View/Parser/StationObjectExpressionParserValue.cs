/*
 * Resolves station object expressions by asking the story universe for the station block named by
 * the term, then returning its rich text, title or description according to the type; an unknown
 * name or type gives null.
 */
using App.DataTypes.Story;
using Common.View.Parser;
using UnityEngine;
using Common.Unity.Attributes;

namespace App.View.Parser
{
    [CreateAssetMenu(menuName = "Common/View/Parser/StationObjectExpressionParserValue", fileName = "StationObjectExpressionParserValue")]
    public class StationObjectExpressionParserValue : AbstractExpressionParserValue
    {
        public override string Parse(string type, string term)
        {
            // With no story universe, the fallback null makes the parse return null.
            var block = Deps.StoryUniverse.Apply<StoryStationBlock>(it => it.GetStationBlock(term), null);
            if (block == null) return null;

            switch (type)
            {
                case "station-object": return block.ToRichText();
                case "station-object-title": return block.Title;
                case "station-object-desc": return block.Description;
            }

            return null;
        }
    }
}

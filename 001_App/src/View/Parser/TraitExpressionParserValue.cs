/*
 * Handles only the trait type: the term is looked up as a persona trait and rendered as rich text
 * without its title, and any other type or unknown trait gives null.
 */
using App.DataTypes.Trait;
using Common.UX;
using Common.View.Parser;
using UnityEngine;

namespace App.View.Parser
{
    [CreateAssetMenu(menuName = "Common/View/Parser/TraitExpressionParserValue", fileName = "TraitExpressionParserValue")]
    public class TraitExpressionParserValue : AbstractExpressionParserValue
    {
        public override string Parse(string type, string term)
        {
            if (type == "trait")
            {
                var trait = PersonaTrait.ByName(term);
                if (trait != null)
                {
                    return trait.ToRichText(new RichTextRequest
                    {
                        WithoutTitle = true
                    });
                }
            }

            return null;
        }
    }
}

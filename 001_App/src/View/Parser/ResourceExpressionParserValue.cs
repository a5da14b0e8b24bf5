/*
 * Resolves resource expressions by looking up the term as a story resource name and returning its
 * rich text, title or description according to the type; an unknown resource or type yields null.
 */
using App.DataTypes.Story;
using Common.View.Parser;
using UnityEngine;
using Common.Unity.Attributes;

namespace App.View.Parser
{
    [CreateAssetMenu(menuName = "Common/View/Parser/ResourceExpressionParserValue", fileName = "ResourceExpressionParserValue")]
    public class ResourceExpressionParserValue : AbstractExpressionParserValue
    {
        public override string Parse(string type, string term)
        {
            var resource = StoryResource.ByName(term);
            if (resource == null) return null;

            switch (type)
            {
                case "resource": return resource.ToRichText();
                case "resource-title": return resource.Title;
                case "resource-desc": return resource.Description;
            }

            return null;
        }
    }
}

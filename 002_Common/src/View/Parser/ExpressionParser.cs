/*
 * Expands placeholders of the form {{name=args}} in a string. The ExpressionParser asset is loaded
 * from Resources on first use and kept in a static field. For each placeholder, its value assets
 * are asked in order and the first non-null answer replaces it; if none answers, the placeholder
 * becomes an empty string.
 */
using System.Text.RegularExpressions;
using UnityEngine;

namespace Common.View.Parser
{
    public abstract class AbstractExpressionParserValue : ScriptableObject
    {
        public abstract string Parse(string type, string term);
    }

    [CreateAssetMenu(menuName = "Common/View/ExpressionParser", fileName = ("ExpressionParser"))]
    public class ExpressionParser : ScriptableObject
    {
        [SerializeField]
        private AbstractExpressionParserValue[] values;

        private static ExpressionParser _parser;

        public static string Parse(string expression)
        {
            string ReplaceExpression(Match match) {
                string method = match.Groups[1].Value;
                string arguments = match.Groups[2].Value;
                foreach (AbstractExpressionParserValue value in _parser.values)
                {
                    string r = value.Parse(method, arguments);
                    if (r != null)
                    {
                        return r;
                    }
                }
                return "";
            }

            if (_parser == null)
            {
                _parser = Resources.Load<ExpressionParser>("ExpressionParser");

                // Nothing is cached on failure, so every later call tries loading again and gets
                // its text back unchanged.
                if (_parser == null)
                {
                    Debug.LogError("Failed to load Resources/ExpressionParser.asset");

                    return expression;
                }
            }

            // Names use letters, digits, underscores or hyphens, and the lazy .*? ends the
            // arguments at the first }}. Example: "Hi {{item=sword}}" calls Parse("item", "sword")
            // on each value asset.
            string pattern = "{{([a-zA-Z0-9_-]{1,})=(.*?)}}";
            string expr = expression;
            foreach (Match match in Regex.Matches(expr, pattern))
            {
                string newExpr = ReplaceExpression(match);

                // Replace swaps every occurrence, so a repeated placeholder is resolved once.
                expr = expr.Replace(match.Value, newExpr);
            }

            return expr;
        }
    }
}

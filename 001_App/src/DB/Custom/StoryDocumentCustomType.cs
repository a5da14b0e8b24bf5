/*
 * Supplies AbstractScriptableCustomType with a lookup resolving a stored string to a StoryDocument
 * via Universe.GetDocument.
 */
using App.DataTypes.Story;
using App.DB.Support;

namespace App.DB.Custom
{
    public class StoryDocumentCustomType : AbstractScriptableCustomType<StoryDocument>
    {
        protected override StoryDocument FindScriptableObject(string value) => Universe.GetDocument(value);
    }
}

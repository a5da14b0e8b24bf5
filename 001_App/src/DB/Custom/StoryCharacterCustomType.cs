/*
 * Supplies AbstractScriptableCustomType with a lookup resolving a stored string to a
 * StoryCharacter via Universe.GetCharacter.
 */
using App.DataTypes.Story;
using App.DB.Support;

namespace App.DB.Custom
{
    public class StoryCharacterCustomType : AbstractScriptableCustomType<StoryCharacter>
    {
        protected override StoryCharacter FindScriptableObject(string value) => Universe.GetCharacter(value);
    }
}

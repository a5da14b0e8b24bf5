/*
 * Supplies AbstractScriptableCustomType with a lookup resolving a stored string to a PersonaTrait
 * via Universe.GetTrait.
 */
using App.DataTypes.Trait;
using App.DB.Support;

namespace App.DB.Custom
{
    public class PersonaTraitCustomType : AbstractScriptableCustomType<PersonaTrait>
    {
        protected override PersonaTrait FindScriptableObject(string value) => Universe.GetTrait(value);
    }
}

/*
 * Read-only access to a persona constructor's setup: anchor transforms for the head, neck, body
 * and photo point, plus eye patterns and ConstructPattern arrays for the nose, mouth, ears, limbs
 * and facial hair. Pieces is an array of arrays, so its rows can differ in length and each row
 * must be bounds-checked on its own.
 */
using View;

namespace App.DataTypes.Generator
{
    public interface IPersonaConstructorConfiguration
    {
        public UnityEngine.Transform Head { get; }
        public UnityEngine.Transform Neck { get; }
        public UnityEngine.Transform Body { get; }
        public UnityEngine.Transform PhotoPoint { get; }
        public PersonaConstructorConfiguration.EyePattern[] EyePatterns { get; }
        public PersonaConstructorConfiguration.ConstructPattern[] Nose { get; }
        public PersonaConstructorConfiguration.ConstructPattern[] Mouth { get; }
        public PersonaConstructorConfiguration.ConstructPattern[] Ears { get; }
        public PersonaConstructorConfiguration.ConstructPattern[] Limbs { get; }
        public PersonaConstructorConfiguration.ConstructPattern[] HairFacials { get; }
        public PersonaConstructorConfiguration.ConstructPattern[][] Pieces { get; }
    }
}

/*
 * Unity component that keeps the configured story character on board as the assistant. On each
 * universe Tick it finds or creates that character's visit. It then gives the visit every story
 * goal whose name starts with ASSISTANT_, the prefix used by the assistant goal assets.
 */
using App.DataTypes.Story;
using Common;
using UnityEngine;

namespace App.Game.Assistant
{
    public class GameAssistantController : MonoBehaviour
    {
        [SerializeField] private StoryCharacter character;
        
        private GamePersonaVisit characterVisit;

        private void Awake()
        {
            GameUniverse.Triggers.On("Tick", Tick);
        }

        private void OnDestroy()
        {
            GameUniverse.Triggers.Off("Tick", Tick);
        }

        private void Tick()
        {
            Deps.Universe.OnExists(instance =>
            {
                // A visit that has become free is replaced, so the assistant is looked up again
                // and re-initialised after it leaves.
                if (characterVisit == default || characterVisit.IsFree)
                {
                    // The out parameter overwrites characterVisit even when the lookup fails. The
                    // fallback below then assigns the created visit in its place.
                    if (!instance.Migration.TryGetVisitByCharacter(character, out characterVisit))
                    {
                        // The assistant comes on board with the first tick of a new station.
                        characterVisit = instance.GetOrCreateCharacterVisit(character);
                        characterVisit?.AcceptFor();
                    }

                    if (characterVisit != null)
                    {
                        InitializeVisit(characterVisit);
                    }
                }
            });
        }

        private void InitializeVisit(GamePersonaVisit gamePersonaVisit)
        {
            if (Deps.StoryUniverse.Try(out var storyUniverse))
            {
                foreach (var goal in storyUniverse.Goals)
                {
                    if (goal.Name.StartsWith("ASSISTANT_"))
                    {
                        gamePersonaVisit.Nature.AddGoal(goal);
                    }
                }
            }
        }
    }
}

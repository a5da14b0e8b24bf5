/*
 * Watches a configured set of protagonist resources and, when one changes, flashes a short message
 * with the signed change: green for a gain, red for a loss. Start builds one observable per entry
 * in scoreResources. Update polls all of them every frame, and each change it detects reaches
 * OnChangeResource with the new and previous values. Messages appear only while scoreElement is
 * set and the universe reports it as opened and not broken.
 */
using App.BehaviourX;
using App.Game;
using App.View.UX;
using Common;
using Common.DI;
using Common.Types;
using Common.Unity.Views;
using Common.UX;
using App.DataTypes.Story;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace App.Game
{
    public class GameGalacticScoreController : MonoBehaviour
    {
        [SerializeField] private StoryElement scoreElement;
        [SerializeField] private StoryResource[] scoreResources;

        private readonly List<ObservableValue<GameResource>> resources = new List<ObservableValue<GameResource>>();

        void Start()
        {
            GameUniverse.Triggers.On("Tick", Tick);

            foreach (var scoreResource in scoreResources)
            {
                // With no protagonist the getter falls back to an empty GameResource, so the
                // observable always has a value to compare.
                resources.Add(ObservableValue<GameResource>.Create(
                    () => new GameResource(Deps.Protagonist.Apply(it => it.Resources.GetOrCreate(scoreResource), new GameResource())),
                    OnChangeResource));
            }
        }
        
        void Update()
        {
            resources.ForEach(it => it.Update());
        }

        void OnDestroy()
        {
            GameUniverse.Triggers.Off("Tick", Tick);

        }

        void OnChangeResource(GameResource value, GameResource oldvalue)
        {
            if (scoreElement && Deps.Universe.Apply(it => it.IsOpenedElement(scoreElement) && !it.IsBrokenElement(scoreElement), false))
            {
                // For example, a score going from 40 to 55 gives diff 15 and a green +15 link,
                // while 55 to 50 gives -5 in red; equal values show nothing.
                var diff = value.Value - oldvalue.Value;
                if (diff != 0)
                {
                    var color = diff >= 0 ? Color.green : Color.red;

                    FocusMessage.Create()
                        .WithText(RichTexts.Bolded(value.Type.Title) + "  " + 
                            RichTexts.Link(new GameResource(value.Type, diff), true, s => RichTexts.Bolded(RichTexts.Colored(s, color))))
                        .AutoDone(3)
                        .Show()
                        ;
                }
            }
        }

        private void Tick() {
            
        }


    }
}

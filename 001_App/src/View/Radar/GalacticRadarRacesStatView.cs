/*
 * Fills a ListView with the visitor races from the story universe. One observable watches the
 * universe, Update polls it each frame, and Render rebuilds every item.
 */
using System.Linq;
using App.DataTypes;
using App.DataTypes.Story;
using Common.Unity.Attributes;
using Common.Unity.Views;
using Common.UX;
using UnityEngine;

namespace App.View.Radar
{
    [UseInjectionOnlyInEditor]
    [RequireComponent(typeof(ListView))]
    public class GalacticRadarRacesStatView : Common.Unity.AbstractComponent
    {
        [SerializeField, Autowired(AutowiredType.Self)]
        private ListView listView;

        private ObservableValue<StoryUniverse> obsUniverse;
        
        private void Start()
        {
            // Observes the universe object itself, so Render runs on a different universe instance
            // and not on changes inside it.
            obsUniverse = ObservableValue<StoryUniverse>.Create(
                () => Deps.StoryUniverse.Apply(it => it),
                Render
            );
        }

        private void Update()
        {
            obsUniverse?.Update();
        }
        
        private void Render(StoryUniverse value)
        {
            // Only races whose species data is marked as visitor are listed; each item keeps the
            // race in Value, which GalacticRadarRaceStatView later matches as an AlienRace.
            listView.Items = value.Races.Where(it => it.Species.Data.IsVisitor).Select(it =>
                new ListViewItem(it.Title, it.PersonaIcon) { Value = it }
            ).ToArray();
        }
    }
}

/*
 * Lists the station objects that produce the radar's current iteration resource. Two observables,
 * one on the story universe and one on the iteration resource, are polled in Update. Both feed one
 * Render, each passing its fresh value together with the other observable's stored Value, so the
 * list is rebuilt whenever either input is rendered.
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
    public class GalacticRadarStationObjectsForIterationView : Common.Unity.AbstractComponent
    {
        [SerializeField, Autowired(AutowiredType.Self)]
        private ListView listView;

        private ObservableValue<StoryUniverse> obsStoryUniverse;
        private ObservableValue<StoryResource> obsIterationResource;
        
        private void Start()
        {
            obsStoryUniverse = ObservableValue<StoryUniverse>.Create(
                () => Deps.StoryUniverse.Apply(it => it),
                RenderStoryUniverse
            );
            obsIterationResource = ObservableValue<StoryResource>.Create(
                () => Deps.Radar.Apply(it => it.IterationResource),
                RenderIterationResource
            );
        }
        
        private void Update()
        {
            obsStoryUniverse?.Update();
            obsIterationResource?.Update();
        }

        private void RenderStoryUniverse(StoryUniverse value)
        {
            // Before obsIterationResource exists this passes null, which renders an empty list.
            Render(value, obsIterationResource?.Value);
        }
        
        private void RenderIterationResource(StoryResource value)
        {
            Render(obsStoryUniverse?.Value, value);
        }
        
        private void Render(StoryUniverse value, StoryResource iterationResource)
        {
            // Either input missing clears the list instead of leaving stale items.
            if (value == null || iterationResource == null)
            {
                listView.Items = System.Array.Empty<ListViewItem>();
                return;
            }
            
            // Keeps only objects with a positive production time whose resource effects include
            // the iteration resource; an object with production time 0 is excluded even if it
            // affects that resource.
            listView.Items = value.StationObjects
                .Where(it => it.ProductionSpec.ProductionTime > 0)
                .Where(it => it.ProductionSpec.ResourceEffects.Has(iterationResource))
                .Select(it => new ListViewItem(it.Title, it.Sprite)
                {
                    Value = it,
                }).ToArray();
        }
    }
}

/*
 * Routes the currently inspected selection to every stat view. Start collects the
 * IAbstractStatView components found on the configured objects, and objects without one are
 * skipped. Each Update compares SelectableHolder.InspectedSelectedObject by reference with the
 * last value seen. Only when it differs does each view get TryInspect with the new object.
 */
namespace App.View
{
    using App.Game;
    using App.Systems;
    using Common.DI;
    using Common.Ext;
    using Common.Unity;
    using System.Collections.Generic;
    using UnityEngine;

    public class StatViews : AbstractComponent
    {
        [SerializeField] private GameObject[] views;
        private readonly List<IAbstractStatView> statViews = new();
        private readonly Inject<InteractiveObject2DSystem> interactiveObject2DSystem;
        /// <summary>
        /// Starts null, so an initial null selection triggers no refresh.
        /// </summary>
        private object selected;

        private void Start()
        {
            views.ForEach(o =>
            {
                if (o.TryGetComponent(out IAbstractStatView view))
                {
                    statViews.Add(view);
                }
            });
        }

        private void Update()
        {
            if (selected != SelectableHolder.InspectedSelectedObject)
            {
                selected = SelectableHolder.InspectedSelectedObject;
                Refresh(SelectableHolder.InspectedSelectedObject);
            }
        }

        private void Refresh(object value)
        {
            statViews.ForEach(it => it.TryInspect(value));
        }
    }
}

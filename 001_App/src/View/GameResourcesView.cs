/*
 * Shows one view per resource in a GameResources collection. Render(true) removes every child
 * except the template and instantiates a fresh copy for each visible resource, ordered by
 * ViewSortingOrder. Render() only re-renders existing copies and toggles them by presence. Start
 * builds once, and a localization version effector polled in Update rebuilds on language changes.
 */
using System.Linq;
using UnityEngine;
using App.BehaviourX;
using Common.Ext;
using Common.Types;
using Common.Unity;
using Common.Unity.Ext;
using Common.Unity.Views;

namespace App.View
{
    public class GameResourcesView : MonoBehaviour
    {
        [SerializeField] private GameResources resources;
        [SerializeField] private GameResourceView resourceViewTemplate;

        private GameResourcesChangeLog changeLog;

        private ObservableValue<ulong> obsL18N;

        public GameResources Resources
        {
            get => resources;
            set => resources = value;
        }

        public GameResourcesChangeLog ChangeLog
        {
            get => changeLog;
            set => changeLog = value;
        }

        private void Awake()
        {
            obsL18N = L18N.VersionEffector(_ => Render(true));
        }

        private void Update()
        {
            obsL18N?.Update();
        }

        private void Start()
        {
            Render(true);
        }

        public void Render(bool recreate = false)
        {
            if (recreate)
            {
                resourceViewTemplate.gameObject.SetActive(false);

                var catalog =
                    resources.Where(pair => !pair.Type.MaxInfinity).Select(pair => pair).ToList();
                // Subtraction gives ascending order; for example orders 5 and 2 compare as 3,
                // placing 2 first.
                catalog.Sort((a, b) => a.Type.ViewSortingOrder - b.Type.ViewSortingOrder);

                // The template is kept so it can be cloned again.
                transform.Clear(tr => tr != resourceViewTemplate.transform);

                foreach (var resource in catalog)
                {
                    // Hidden types never get a view, so later refreshes cannot show them either.
                    if (resource.Type.ViewHidden)
                    {
                        continue;
                    }

                    var newResourceView = Instantiate(resourceViewTemplate, transform);
                    newResourceView.gameObject.SetActive(true);
                    newResourceView.Context = resources;
                    newResourceView.ContextChangeLog = changeLog;
                    newResourceView.Resource = resource.Type;
                    newResourceView.Render(resource, null, null);
                }
            }
            else
            {
                // Inactive children are included so a view hidden earlier reappears once its
                // resource is present again.
                GetComponentsInChildren<GameResourceView>(true).ForEach(view =>
                {
                    if (view == resourceViewTemplate)
                    {
                        return;
                    }

                    if (resources.Has(view.Resource))
                    {
                        view.gameObject.SetActive(true);
                        view.Render(resources.Get(view.Resource), resources, changeLog);
                    }
                    else
                    {
                        view.gameObject.SetActive(false);
                    }
                });
            }
        }
    }
}

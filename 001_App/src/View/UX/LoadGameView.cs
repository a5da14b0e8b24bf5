/*
 * Holds the save list, the enclosing window template and an injected SaveManager, and calls Render
 * once at Start.
 */
using App.DB;
using App.DB.Support;
using Common.DI;
using Common.Unity;
using Common.Unity.Attributes;
using Common.UX;
using Common.View;
using Common.Unity.Components;
using UnityEngine;
using Utils = Common.Ext.Utils;

namespace App.View.UX
{
    [UseInjectionOnlyInEditor]
    public partial class LoadGameView : AbstractComponent
    {
        [SerializeField][Member(null)] private ListView selectSave;
        [SerializeField][Autowired(AutowiredType.Ancestor)] private WindowContentTemplate windowContentTemplate;
        private readonly Inject<SaveManager> saveManager;

        private void Start()
        {
            Render();
        }
    }
}

/*
 * Registers this canvas with the injected TooltipSystem on Start and OnEnable and unregisters it
 * on OnDisable and OnDestroy. Each call is skipped when no TooltipSystem exists. On the first
 * activation both OnEnable and Start run, so RegisterCanvas is called twice.
 */
using Common.DI;
using Common.Unity.Ext;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Common.UX
{
    public class TooltipCanvas : MonoBehaviour
    {
        [SerializeField]
        private Camera uiCamera;
        
        private Inject<TooltipSystem> tooltipSystem;
        
        public Camera UICamera => uiCamera;

        private void Register()
        {
            if (tooltipSystem.Exists)
                tooltipSystem.Get.RegisterCanvas(this);
        }
        
        private void Unregister()
        {
            if (tooltipSystem.Exists)
                tooltipSystem.Get.UnregisterCanvas(this);
        }

        private void OnDestroy()
        {
            Unregister();
        }

        void Start()
        {
            Register();
        }

        private void OnEnable()
        {
            Register();
        }
        
        private void OnDisable()
        {
            Unregister();
        }
    }
}

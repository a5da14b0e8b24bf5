/*
 * Runs a full-screen overlay that locks the interface. While shown, it deactivates the listed
 * objects that were active and reactivates them on hide. The static Show and Hide reach the
 * registered instance through Dependency and do nothing without one. The fade variants tween every
 * descendant image over 0.5 s, while the hidden variants switch instantly. Each lock and unlock
 * raises a GM trigger.
 */
using System.Collections.Generic;
using System.Linq;
using App.Game;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.Unity;
using Common.Unity.Attributes;
using Common.View;
using Common.Unity.Components;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utils = Common.Ext.Utils;

namespace App.View.UX
{
    public class LockScreen : AbstractComponent
    {
        [SerializeField] private GameObject[] lockObjects;
        [Autowired(AutowiredType.Descendant)] private List<Image> images;
        private readonly List<GameObject> lockedObjects = new List<GameObject>();
        /// <summary>
        /// Every image fades in to this one alpha, taken from the first image; with no images it
        /// stays 0.
        /// </summary>
        private float defaulAlpha;

        protected override void Awake()
        {
            base.Awake();
            if (images.Count > 0)
            {
                defaulAlpha = images[0].color.a;
            }
        }

        private void Lock()
        {
            // Drops entries that were destroyed or turned back on elsewhere. Objects still hidden
            // from an earlier Lock are kept, and a second Lock does not add them again.
            lockedObjects.RemoveAll(o => o == null || o.activeSelf);
            lockObjects?.ForEach(o =>
            {
                if (o.activeSelf)
                {
                    // Only objects active now are hidden and remembered, so Unlock never turns on
                    // anything that was already off.
                    o.gameObject.SetActive(false);
                    lockedObjects.Add(o);
                }
            });
            
            GM.Trigger("LockScreen");
        }
        
        private void Unlock()
        {
            // Works on a copy of the list before clearing it.
            lockedObjects?.ToList().ForEach(o => o.gameObject.SetActive(true));
            lockedObjects?.Clear();
            
            GM.Trigger("UnlockScreen");
        }
        
        public void FadeIn()
        {
            Lock();

            gameObject.SetActive(true);
            images?.ForEach(image =>
            {
                image.DOKill();
                // Each image restarts from transparent, so every fade-in lasts the full 0.5 s.
                image.color = image.color.WithAlpha(0);
                image.DOFade(defaulAlpha, 0.5f);
            });
        }
        
        public void ShowHidden()
        {
            gameObject.SetActive(true);
            Lock();
            images?.ForEach(image =>
            {
                image.DOKill();
                // The overlay is active but left fully transparent.
                image.color = image.color.WithAlpha(0);
            });
        }
        
        public void HideHidden()
        {
            gameObject.SetActive(false);
            Unlock();
        }
        
        public void FadeOut()
        {
            // Example: after ShowHidden every alpha is 0, so this hides at once with no tween.
            if (images == null || images.All(image => image.color.a < 0.01f))
            {
                HideHidden();
                return;
            }
            
            gameObject.SetActive(true);
            images?.ForEach(image =>
            {
                // The last image's completion calls Hide(false), which finds the images already faded
                // and takes the immediate hide path.
                image.DOKill();
                var tween = image.DOFade(0, 0.5f);
                // Only the last image's tween gets the completion callback.
                if (image == images[images.Count - 1]) tween.OnComplete(() => Hide(false));
            });
        }

        public static void Show(bool hidden = false)
        {
            if (Dependency.TryGet<LockScreen>(out var instance))
            {
                if (hidden) instance.ShowHidden();
                else instance.FadeIn();
            }
        }

        public static void Hide(bool hidden = false)
        {
            if (Dependency.TryGet<LockScreen>(out var instance))
            {
                if (hidden) instance.HideHidden();
                else instance.FadeOut();
            }
        }
    }
}

/*
 * Mirrors Unity's visibility messages for the renderer on this object: each message updates a flag
 * and invokes an optional callback.
 */
using System;
using UnityEngine;

namespace Common.GFX
{
    [RequireComponent(typeof(Renderer))]
    public class InvisibleRendererIndicator : MonoBehaviour
    {
        public bool Invisable => invisable;
        public bool Visable => !invisable;
        
        public Action OnBecomeInvisible { get; set; }
        public Action OnBecomeVisible { get; set; }

        /// <summary>
        /// Starts false, so the object reads as visible until the first invisible message arrives.
        /// </summary>
        private bool invisable;

        private void OnBecameInvisible()
        {
            invisable = true;
            OnBecomeInvisible?.Invoke();
        }
    
        private void OnBecameVisible()
        {
            invisable = false;
            OnBecomeVisible?.Invoke();
        }
    }
}

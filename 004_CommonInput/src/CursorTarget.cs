/*
 * Keeps a static registry of live CursorTarget components and a Selected flag that each one
 * toggles through Select and Unselect. Awake, Start and every Update all call Register, and the
 * registered flag makes sure an instance is added only once. OnDestroy removes it again.
 */
using System.Collections.Generic;
using Common.DI;
using Common.Ext;
using Common.Unity.Components;
using UnityEngine;

namespace Common.Input
{
    public class CursorTarget : MonoBehaviour
    {
        private static readonly List<CursorTarget> Targets = new List<CursorTarget>();
        public bool Selected { get; private set; }
        private readonly Inject<CursorSystem> cursorSystem;

        private bool registered;


        /// <summary>
        /// Clears the registry at subsystem registration, so entries from an earlier play session
        /// do not survive when the domain is not reloaded.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ReloadDomain()
        {
            Targets.Clear();
        }

        public void Select()
        {
            if(!Selected)
                Selected = true;
        }

        public void Unselect()
        {
            if (Selected)
            {
                Selected = false;
            }
        }

        private void Awake()
        {
            Register();
        }

        private void Start()
        {
            Register();
        }

        private void Update()
        {
            if (!registered)
            {
                Register();
            }
        }

        private void Register()
        {
            if(registered) return;
            registered = true;
            Targets.Add(this);
        }

        private void Unregister()
        {
            if (registered)
            {
                Targets.Remove(this);
                registered = false;
            }
        }

        private void OnDestroy()
        {
            Unregister();
        }
    }
}

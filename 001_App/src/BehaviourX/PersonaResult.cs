using System;
using System.Collections.Generic;
using System.Linq;
using App.DataTypes;
using App.DataTypes.Story;
using App.Game;
using App.View;
using Common.Types;
using Common.Unity.Ext;
using Systems;
using UnityEngine;
using Object = UnityEngine.Object;

namespace App.BehaviourX
{
    /// <summary>
    /// A generated persona: the seed, race and params that rebuild it, its scores, the document
    /// values drawn for it, and the scene objects made for it (the full-size view with its
    /// controller, the mini view for the station and the lazily taken photo).
    /// </summary>
    public class PersonaResult : IDisposable
    {
        public uint Seed;
        public AlienRace Race;
        public StoryCharacter Character;
        public PersonaResultParams Params;

        /// <summary>
        /// Average female and funny scores over the scored parts.
        /// </summary>
        public float Female;
        public float Funny;

        /// <summary>
        /// In pixels: how far above its spawn point the persona stands.
        /// </summary>
        public int Height;

        /// <summary>
        /// Field values by field name, shared by all documents of the persona.
        /// </summary>
        public Dictionary<string, PersonaDocumentValue> Data = new Dictionary<string, PersonaDocumentValue>();

        public GameObject View;
        public MiniPersonaView MiniView;
        public LazyValue<Sprite> SelfPhoto;

        public PersonaResultState State;
        public GamePersonaVisit Visit;

        private PersonaController controller;
        private bool disposed;

        /// <summary>
        /// The controller on View, looked up once.
        /// </summary>
        public PersonaController Controller
        {
            get
            {
                if (!controller && View) controller = View.GetComponent<PersonaController>();
                return controller;
            }
        }

        /// <summary>
        /// True while the persona can still be checked: it has a view, is not disposed and no
        /// decision (accept, reject, destroy) has been made.
        /// </summary>
        public bool IsStateValid() => !disposed && View && State == PersonaResultState.NEW;

        public bool IsShown() => View && View.activeSelf;

        /// <summary>
        /// The documents the race must show, as the universe requires them now, that the visit
        /// does not hold; without a universe nothing is required.
        /// </summary>
        public List<StoryDocument> FindNotExistsDocuments()
        {
            if (!Race) return new List<StoryDocument>();
            var required = Deps.Universe.Apply(it => it.FindRequiredDocumentsFor(Race), null);
            if (required == null) return new List<StoryDocument>();
            var documents = Visit?.Documents;
            return required.Where(document => documents == null || !documents.Has(document)).ToList();
        }

        /// <summary>
        /// Shows the view standing on position: it is raised by Height, as at its spawn.
        /// </summary>
        public void ShowAt(Vector3 position)
        {
            if (!View) return;
            View.transform.position = position + new Vector3(0, Height).PixelToRelative();
            View.SetActive(true);
        }

        /// <summary>
        /// Disposes the controller and destroys the views and the photo, once. Seed, race and
        /// params stay, so the persona can be spawned again from them.
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;

            var controller = Controller;
            if (controller) controller.Dispose();

            if (MiniView) Object.Destroy(MiniView.gameObject);
            if (View) Object.Destroy(View);
            if (SelfPhoto != null && SelfPhoto.Exists)
            {
                // The photo and its texture were rendered for this persona alone.
                var photo = SelfPhoto.Get;
                if (photo && photo.texture) Object.Destroy(photo.texture);
                if (photo) Object.Destroy(photo);
            }

            MiniView = null;
            View = null;
            Data?.Clear();
        }
    }
}

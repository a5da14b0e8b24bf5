/*
 * Two MonoBehaviours list a persona's traits. PersonaTraitsView rebuilds its children from the
 * Traits list, cloning the template once per trait and handing each clone its trait.
 * PersonaTraitView fills its Name and Icon descendants from its trait. Both render on Start and
 * again whenever their property is set.
 */
using System.Collections.Generic;
using App.DataTypes.Trait;
using Common.Ext;
using Common.Unity.Ext;
using UnityEngine;


namespace App.View
{
    public class PersonaTraitsView: MonoBehaviour
    {
        IList<PersonaTrait> traits;
        public IList<PersonaTrait> Traits
        {
            get => traits;
            set
            {
                traits = value;
                Render();
            }
        }

        [SerializeField]
        PersonaTraitView itemViewTemplate = default;

        void Start()
        {
            Render();
        }

        void Render()
        {
            // All children are destroyed first, so each render replaces the list; a null list
            // leaves it empty.
            transform.Clear();

            IList<PersonaTrait> traits = this.traits;
            if (traits == null)
            {
                return;
            }

            traits.ForEach(trait =>
            {
                var view = Instantiate(itemViewTemplate, transform);
                view.PersonaTrait = trait;
            });
        }
    }

    public class PersonaTraitView : MonoBehaviour
    {
        [SerializeField]
        PersonaTrait personaTrait;
        public PersonaTrait PersonaTrait
        {
            get => personaTrait;
            set
            {
                personaTrait = value;
                Render();
            }
        }

        private void Start()
        {
            Render();
        }

        void Render()
        {
            // A null trait deactivates the view.
            gameObject.SetActive(personaTrait != null);

            if (personaTrait)
            {
                if (transform.TryFindDeepChild("Name", out TMPro.TMP_Text name))
                {
                    name.text = personaTrait.Title;
                }

                if (transform.TryFindDeepChild("Icon", out UnityEngine.UI.Image icon))
                {
                    icon.sprite = personaTrait.Icon;
                    // The icon is hidden when the trait has no sprite.
                    icon.gameObject.SetActive(icon.sprite);
                }
            }
        }
    }
}

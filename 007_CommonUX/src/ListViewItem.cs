/*
 * ListViewItem is a serializable record for one list entry: texts, icon, flags, an untyped value
 * and counter, and two selection events. ListViewItemView is an abstract component that displays
 * one such record. A caller passes it the owning ListView, the item and whether it is selected
 * through SetListViewItem, which stores all three and then calls Render for the subclass to draw.
 * The Text, ExtraText and Icon setters write straight into named child objects and hide any child
 * whose value is empty.
 */
using System;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Common.UX
{
    [Serializable]
    public class ListViewItem
    {
        public string Uid
        {
            get { return uid; }
            set { uid = value; }
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public string ExtraText
        {
            get { return extraText; }
            set { extraText = value; }
        }

        public Sprite Icon
        {
            get { return icon; }
            set { icon = value; }
        }

        public object Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public object Counter
        {
            get { return counter; }
            set { counter = value; }
        }

        public string[] Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        public UnityEvent<Transform> OnSelected
        {
            get { return onSelected; }
        }

        public UnityEvent<Transform> OnBeforeSelected
        {
            get { return onBeforeSelected; }
        }

        [SerializeField] 
        private string uid;
        [SerializeField] 
        private string text;
        [SerializeField] 
        private string extraText;
        [SerializeField] 
        private Sprite icon;
        [SerializeField] 
        private string[] flags = Array.Empty<string>();
        [SerializeField] 
        private UnityEvent<Transform> onSelected = new UnityEvent<Transform>();
        [SerializeField] 
        private UnityEvent<Transform> onBeforeSelected = new UnityEvent<Transform>();
        /// <summary>
        /// Neither value nor counter has SerializeField, so Unity does not save them; they exist
        /// only at runtime, set through a constructor or the properties.
        /// </summary>
        private object value;

        private object counter;

        /// <summary>
        /// Each constructor sets only its own fields; flags and both events keep their field
        /// initializers, so they are never null after construction.
        /// </summary>
        public ListViewItem(object value)
        {
            this.value = value;
        }
        
        public ListViewItem(string text, Sprite icon = null, string extraText = null)
        {
            this.text = text;
            this.icon = icon;
            this.extraText = extraText;
        }
        public ListViewItem(Sprite icon)
        {
            this.icon = icon;
        }
    }

    [UseInjectionOnlyInEditor(WithoutEventBinding = true)]
    public abstract class ListViewItemView : Unity.AbstractComponent, IListViewItemView
    {
        /// <summary>
        /// Write-only: every set searches the hierarchy for a TMP_Text child named "Text", and the
        /// value is dropped if no such child is found. Null or "" hides the label rather than
        /// showing it empty.
        /// </summary>
        public string Text
        {
            set
            {
                if(transform.TryFindDeepChild<TMP_Text>("Text", out var textObj))
                {
                    textObj.text = value;
                    textObj.gameObject.SetActive(!string.IsNullOrEmpty(value));
                }
            }
        }

        public string ExtraText
        {
            set
            {
                if(transform.TryFindDeepChild<TMP_Text>("ExtraText", out var textObj))
                {
                    textObj.text = value;
                    textObj.gameObject.SetActive(!string.IsNullOrEmpty(value));
                }
            }
        }

        public Sprite Icon
        {
            set
            {
                // SetActive(value) relies on Unity's implicit Object-to-bool conversion, so a null
                // or destroyed sprite hides the image.
                if(transform.TryFindDeepChild<Image>("Icon", out var iconImg))
                {
                    iconImg.sprite = value;
                    iconImg.gameObject.SetActive(value);
                }
            }
        }
        
        protected ListView Context => _context;
        protected ListViewItem Item => _item;
        protected bool Selected => _selected;

        private ListViewItem _item;
        private bool _selected;
        private ListView _context;

        /// <summary>
        /// This is the only place the three backing fields are set, and Render runs after all of
        /// them, so an override always sees a matching item, context and selection state.
        /// </summary>
        public void SetListViewItem(ListView ctx, ListViewItem item, bool selected)
        {
            _context = ctx;
            _item = item;
            _selected = selected;
            Render();
        }

        public virtual void Remove()
        {
            // DestroyImmediate removes the object at once rather than at the end of the frame.
            DestroyImmediate(gameObject);
        }

        /// <summary>
        /// Does nothing by default; subclasses draw Item here using Selected and Context.
        /// </summary>
        public virtual void Render()
        {
        }
    }
}

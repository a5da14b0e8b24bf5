/*
 * Story element asset: a kind, a title and description passed through ExprOrT when read, an icon
 * and a default value. It asks the Universe dependency whether it is broken or opened, and it
 * formats itself as rich text for display.
 */
using Common;
using Common.DI;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.DataTypes.Story
{
    [CreateAssetMenu(fileName = "Element", menuName = "Story/Element", order = -1)]
    public class StoryElement : ScriptableObject, IToRichText
    {
        [SerializeField] private StoryElementKind kind;
        [SerializeField] private string title;

        public StoryElementKind Kind
        {
            get => kind;
            set => kind = value;
        }

        public string Title
        {
            get => title.ExprOrT();
            set => title = value;
        }

        public string Description
        {
            get => description.ExprOrT();
            set => description = value;
        }

        public Sprite Icon
        {
            get => icon;
            set => icon = value;
        }

        public int DefaultValue
        {
            get => defaultValue;
            set => defaultValue = value;
        }

        [SerializeField] private Sprite icon;
        [SerializeField] private string description;

        [SerializeField] private int defaultValue;

        /// <summary>
        /// Both checks pass false as the fallback to Apply. If the fallback is used, the element
        /// reads as not broken and not opened, and so as not available.
        /// </summary>
        public bool IsBroken => Deps.Universe.Apply(it => it.IsBrokenElement(this), false);
        public bool IsOpened => Deps.Universe.Apply(it => it.IsOpenedElement(this), false);
        /// <summary>
        /// Available only when the element is opened and not broken.
        /// </summary>
        public bool IsAvailable => !IsBroken && IsOpened;
        public bool IsNotAvailable => !IsAvailable;

        public static StoryElement Get(string nm) =>
            Deps.StoryUniverse.Apply(it => it.GetElement(nm), null);

        /// <summary>
        /// Produces the bold title, then the value in bold green, then a line break and the
        /// description, for example a bold title followed by a green bold 5.
        /// </summary>
        public string ToRichText(int value)
        {
            return "<b>" + Title + "</b> " + RichTexts.Colored(RichTexts.Bolded(value), Color.green) + "\n" + Description;
        }

        public string ToRichText()
        {
            return "<b>" + Title + "</b>\n" + Description;
        }
    }
}

/*
 * Plain data for one dialogue line: its text, its side, an optional lifetime, and show, shown and
 * hide callbacks.
 */
using System;

namespace App.View
{
    public class DialogueMessage
    {
        public String Text;
        public Boolean Right;
        public Nullable<Single> Timelife;
        public Action OnShow;
        public Action OnShown;
        public Action OnHide;
    }
}

/*
 * Base for incidents tied to one story element: the element is looked up by the name stored in the
 * "Element" argument, and the title falls back to a localized unknown-element label when no
 * element is found.
 */
using App.DataTypes.Story;
using Common.Types;

namespace App.Game.Incident.Impl {
    public abstract class AbstractElementIncidentImpl : AbstractIncidentImpl {

        /// <summary>
        /// Resolved again on every access through StoryElement.Get, so a changed "Element" argument
        /// is reflected immediately.
        /// </summary>
        protected StoryElement Element => StoryElement.Get(GetString(nameof(Element)));

        protected AbstractElementIncidentImpl(GameIncident incident) : base(incident) { }

        public override string GetTitleInfoText() {
            return Element ? Element.Title : L18N.T("gm.unknown.element");
        }
    }
}

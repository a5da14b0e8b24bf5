/*
 * Routes TextMesh Pro link browsing and tooltip requests to handlers configured in the inspector.
 * A link id of the form 'type:value:additional' is split at colons. The type is lowercased and
 * compared with each handler's lowercased Type, and every matching handler with a non-null event
 * receives the parts. Several handlers with the same type all fire. Ids without a colon yield a
 * null type and match no handler.
 */
using System;
using System.Collections.Generic;
using App.DataTypes.Story;
using App.DataTypes.Trait;
using Common.Unity.Ext;
using UnityEngine;
using Common.UX;
using UnityEngine.SceneManagement;
using Common.Types;
using TMPro;
using UnityEngine.Events;

namespace App.Systems
{
    /// <summary>
    /// One inspector entry: the link type it answers, and the events raised for browsing and for
    /// tooltips.
    /// </summary>
    [Serializable]
    public class TextLinkSystemHandler
    {
        [SerializeField]
        private string type;

        [SerializeField]
        private UnityEvent<string, string, string> onBrowse;

        [SerializeField]
        private UnityEvent<Common.Tooltip, string, string, string> onApplyTooltip;

        /// <summary>
        /// link id prefix 
        /// </summary>
        public string Type => type;

        /// <summary>
        /// Browse <link id="type:foo:bar">something</link>
        /// </summary>
        public UnityEvent<string, string, string> OnBrowse => onBrowse;

        /// <summary>
        /// Tooltip for <link id="type:foo:bar">something</link>
        /// </summary>
        public UnityEvent<Common.Tooltip, string, string, string> OnApplyTooltip => onApplyTooltip;
    }
    
    public class TextLinkSystem : MonoBehaviour
    {
        [SerializeField]
        private List<TextLinkSystemHandler> handlers = new List<TextLinkSystemHandler>();
        
        /// <summary>
        /// Only the first segment, lowercased, so 'Trait:brave' gives 'trait'.
        /// </summary>
        private string GetLinkIdType(string ID)
        {
            if (ID.Contains(":"))
            {
                return ID.Split(':')[0].ToLower();
            }

            return null;
        }

        private string GetLinkIdValue(string ID)
        {
            if (ID.Contains(":"))
            {
                // 'trait:brave' gives 'brave', with its casing kept. The value may be empty, as in
                // 'trait::x'.
                var parts = ID.Split(new []{':'}, 3);
                if (parts.Length < 2)
                {
                    return null;
                }
                
                return parts[1];
            }

            return null;
        }

        private string GetLinkIdAdditional(string ID)
        {
            if (ID.Contains(":"))
            {
                // The three-piece limit keeps any further colons inside this part, so
                // 'res:gold:a:b' gives 'a:b'. With no second colon the result is null.
                var parts = ID.Split(new[] {':'}, 3);
                if (parts.Length < 3)
                {
                    return null;
                }
                
                return parts[2];
            }

            return null;
        }
        
        /// <summary>
        /// For the link id 'Trait:brave', each handler whose type is trait gets OnBrowse('trait',
        /// 'brave', null).
        /// </summary>
        public void Browse(TMP_LinkInfo linkInfo)
        {
            var type = GetLinkIdType(linkInfo.GetLinkID());
            var idValue = GetLinkIdValue(linkInfo.GetLinkID());
            var idAdditional = GetLinkIdAdditional(linkInfo.GetLinkID());

            foreach (var handler in this.handlers)
            {
                if (handler.Type.ToLower() == type && handler.OnBrowse != null)
                {
                    handler.OnBrowse?.Invoke(type, idValue, idAdditional);
                }
            }
        }
        
        /// <summary>
        /// Matches handlers the same way as Browse. The tooltip object goes first so that handlers
        /// can fill it in place.
        /// </summary>
        public void ApplyTooltip(TMP_LinkInfo linkInfo, Common.Tooltip tooltip)
        {
            var type = GetLinkIdType(linkInfo.GetLinkID());
            var idValue = GetLinkIdValue(linkInfo.GetLinkID());
            var idAdditional = GetLinkIdAdditional(linkInfo.GetLinkID());

            foreach (var handler in this.handlers)
            {
                if (handler.Type.ToLower() == type && handler.OnApplyTooltip != null)
                {
                    handler.OnApplyTooltip?.Invoke(tooltip, type, idValue, idAdditional);
                }
            }
        }
    }
}

/*
 * Shows one email row in a list: Start fills the sender, the localized subject, and the optional
 * creation time and importance marker from the bound item's GameEmail. Each frame, Update passes
 * the email's read flag to an observable whose callback, RenderRead, sets the texts to bold for
 * unread mail and normal for read mail.
 */
using App.Game;
using Common.Types;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.Unity.Views;
using Common.UX;
using TMPro;
using UnityEngine;

namespace App.View.Emailbox {
    [UseInjectionOnlyInEditor(WithoutEventBinding = true)]
    public class EmailboxItemView : ListViewItemView {
        [SerializeField] [Member("From")] private TMPro.TMP_Text uiFrom;
        [SerializeField] [Member("Subject")] private TMPro.TMP_Text uiSubject;
        [SerializeField] [Member("CreatedAt")] private TMPro.TMP_Text uiCreatedAt;
        [SerializeField] [Member("Important")] private RectTransform uiImportant;

        private ObservableValue<bool> viewRead;

        private void Start() {
            if (Item?.Value is not GameEmail email) return;
            
            uiFrom.text = email.From;
            uiSubject.text = L18N.ExprOrT(email.Subject);

            if (uiCreatedAt) {
                uiCreatedAt.text = email.CreatedAt.ToStringWithTime();
            }

            if (uiImportant) {
                uiImportant.gameObject.SetActive(email.Important);
            }

            // The observable is only created once Start has found a GameEmail, so until then
            // Update's null-conditional skips the read check.
            viewRead = ObservableValue<bool>.Create(false, RenderRead);
        }

        private void RenderRead(bool read) {
            uiFrom.fontStyle = uiSubject.fontStyle = read ? FontStyles.Normal : FontStyles.Bold;
            if (uiCreatedAt) {
                // The creation time copies the style just assigned to From, so all three texts
                // share the same weight.
                uiCreatedAt.fontStyle = uiFrom.fontStyle;
            }
        }

        private void Update() {
            if (Item?.Value is not GameEmail email) return;

            viewRead?.Watch(email.Read);
        }
    }
}

/*
 * Shows a visit's full name and its last 20 audit records, one timestamped line per record. Start
 * builds an ObservableValue from the record count and a callback that rewrites the description
 * text, and Update polls it every frame.
 */
using System;
using System.Linq;
using App.Game;
using Common.Types;
using Common.View;
using Common.Unity;
using Common.Unity.Attributes;
using TMPro;
using Common.Unity.Views;
using System.Text;
using Game;

namespace App.View.Audit {
    public class VisitAuditWindowView : AbstractComponent {
        [Autowired]
        private WindowContentTemplate template;

        [Member("Title")]
        private TMP_Text uiTitle;

        [Member("Description")]
        private TMP_Text uiDescription;
        
        private ObservableValue<int> auditRecordCount;

        private void Start() {
            // When the context is not a visit, the labels are left as they are and the observable
            // stays null.
            if (template.Context is not GamePersonaVisit visit) return;

            this.uiTitle.text = visit.FullName;
            auditRecordCount = ObservableValue<int>.Create(
                () => visit.Audit.Count,
                value => {
                    var sb = new StringBuilder();
                    foreach (var record in visit.Audit.TakeLast(20)) {
                        // Each line reads like "[14:05] Action a, b". The data part is joined with
                        // commas and left out when Data is null.
                        sb.Append("[").Append(record.CreatedAt.ToString("HH:mm")).Append("] ");
                        sb.Append(record.Action);
                        if (record.Data != null) {
                            sb.Append(" ").Append(string.Join(", ", record.Data));
                        }
                        sb.Append("\n");
                    }
                    this.uiDescription.text = sb.ToString();
                }
            );
        }
        
        private void Update() {
            // Without a visit (the HUD's visitors button) Start creates no observable.
            this.auditRecordCount?.Update();
        }
    }
}

/*
 * Runs the document scanner for one scene. Activate disables dragging and selecting documents.
 * Update then raycasts each click and calls Compare on the topmost ComparableArea hit.
 * MarkToCompare builds a left/right pair of ComparableTargets and judges it, raising success,
 * failure or invalid events. The first find of a fake field on a visit document grants its award
 * and refreshes the found-errors counter and progress label. LoadVisit sets the visit the judging
 * reads from, and refills document renderers that have no story document with a copy holding
 * original values.
 */
using System.Linq;
using App.Game;
using Common;
using Common.DI;
using Common.Ext;
using Common.Input;
using Common.Types;
using Common.UX;
using Common.Unity.Ext;
using DG.Tweening;
using Lean.Touch;
using UnityEngine;
using UnityEngine.Events;
using App.BehaviourX;
using App.BehaviourX.Table;
using UnityEngine.UI;
using App.DataTypes.Story;
using App.DataTypes.Trait;
using App.View;
using Game;
using RectTransform = UnityEngine.RectTransform;

namespace App.Systems
{
    public class ComparableSystem : SingletonPerScene<ComparableSystem>
    {
        [SerializeField] private RectTransform foundErrorsPane;
        [SerializeField] private TMPro.TMP_Text foundErrorsCounter;
        [SerializeField] private RectTransform foundErrorsKeepSearchingPane;
        [SerializeField] private TMPro.TMP_Text foundErrorsKeepSearchingLabel;
        [SerializeField] private Color highlightColor = Color.yellow;
        /// <summary>
        /// Serialized, so it can start true from the inspector; Activate and Deactivate only act
        /// when it differs from the target state.
        /// </summary>
        [SerializeField] private bool _activated;
        [SerializeField] private UnityEvent onFailed = new UnityEvent();
        [SerializeField] private UnityEvent onSuccess = new UnityEvent();
        [SerializeField] private UnityEvent onInvalid = new UnityEvent();
        [SerializeField] private UnityEvent<ComparableTarget> onNewTypo = new UnityEvent<ComparableTarget>();
        [SerializeField] private UnityEvent onClear = new UnityEvent();
        [SerializeField] private UnityEvent onActivate = new UnityEvent();
        [SerializeField] private UnityEvent onDeactivate = new UnityEvent();
        [SerializeField] private UnityEvent onMarkToCompare = new UnityEvent();
        [Common.Unity.Attributes.Member("InvalidFactor")] private TMPro.TMP_Text invalidFactor;
        [SerializeField] private bool debug;

        /// <summary>
        /// The current pair being marked; both are reset by Clear, which Activate and Deactivate
        /// each call.
        /// </summary>
        private ComparableTarget left;
        private ComparableTarget right;
        /// <summary>
        /// Set by LoadVisit; source of the documents and found/invalid counts, and may be null.
        /// </summary>
        private GamePersonaVisit visit;

        private readonly Inject<GameProtagonist> protagonist;
        private readonly Inject<GameUniverse> universe;
        private readonly Inject<GameSpaceStation> spaceStation;
        private readonly Inject<GameFaker> faker;
        private readonly Inject<GameUniverseMigration> migration;
        
        public ComparableTarget Left => left;

        public ComparableTarget Right => right;

        public bool Activated => _activated;

        public Color HighlightColor => highlightColor;

        public UnityEvent OnActivate => onActivate;

        public UnityEvent OnDeactivate => onDeactivate;

        public UnityEvent OnMarkToCompare => onMarkToCompare;

        public UnityEvent OnClear => onClear;

        public UnityEvent OnSuccess => onSuccess;

        public UnityEvent<ComparableTarget> OnNewTypo => onNewTypo;

        public void LoadVisit(GamePersonaVisit visit)
        {
            this.visit = visit;

            // The stored last error type is reset on every load, including a null visit.
            Deps.Universe.OnExists(instance => instance.SetValue("checking.last.error.type", null));
            
            if (visit != null)
            {
                var documentsRenderers = GetComponentsInChildren<DocumentRenderer>();
                documentsRenderers.ForEach(documentRenderer =>
                {
                    // Only renderers not bound to a story document are refilled.
                    if (documentRenderer.StoryDocument == null)
                    {
                        // The renderer is first cleared with a null document, then Apply is called
                        // once per visit document.
                        documentRenderer.Apply((PersonaDocument) null);
                        visit.Documents.ForEach(document =>
                        {
                            // A new document of the same type and persona is filled with
                            // ORIGINAL-kind values, so the renderer shows the true data rather
                            // than the visit's values.
                            var validDocument = new PersonaDocument(document.Type, document.Persona);
                            document.GetTypedFields().ForEach(field =>
                            {
                                faker.Get.GenerateDocumentField(validDocument, visit, field, GameFakerValueKind.ORIGINAL);
                            });
                            documentRenderer.Apply(validDocument);
                        });
                    }
                });
            }
        }

        public bool IsCompare(string uid)
        {
            // && binds tighter than ||, so this is true when either marked side carries the uid.
            return left != null && left.uid == uid || right != null && right.uid == uid;
        }

        /// <summary>
        /// Expects both sides set, which MarkToCompare ensures; if both are fake, the right side is
        /// returned.
        /// </summary>
        private ComparableTarget GetInvalidTarget()
        {
            if (right.isInvalid)
            {
                return right;
            }
            if (left.isInvalid)
            {
                return left;
            }

            return null;
        }

        private void HandleNewTypo(ComparableTarget invalidTarget)
        {
            onNewTypo.Invoke(invalidTarget);
            
            // The field's award is copied, then scaled by the protagonist visit's award factors
            // (when a protagonist exists) and then by this visit's factors.
            var fieldAward = new GameResources(invalidTarget.field.Award);
            Deps.Protagonist.OnExists(instance =>
            {
                fieldAward.ApplyEffectFactors(instance.Visit.Nature.FindEffectFactors(PersonaTraitEffectKind.AWARD_EFFECT));
            });                
            fieldAward.ApplyEffectFactors(visit.Nature.FindEffectFactors(PersonaTraitEffectKind.AWARD_EFFECT));
            
            if (fieldAward.IsNotEmpty())
            {
                HUDTextView.Create("ComparableSystem")
                    .WithText(RichTexts.Links(fieldAward, "  "))
                    .AutoDestroy(1.75f)
                    .SlideUp(2f)
                    .ShowAtCursor();
                // Stats are refreshed only when the scaled award is not empty.
                RenderStats();            
            }            
        }

        private void RenderStats()
        {
            // With a null visit the null-conditional yields null, the comparison is false and the
            // panes are hidden.
            if (visit?.Documents.FoundInvalidCount > 0)
            {
                if (foundErrorsPane)
                {
                    foundErrorsPane.gameObject.SetActive(true);
                }

                if (foundErrorsCounter)
                {
                    foundErrorsCounter.text = visit.Documents.FoundInvalidCount.ToString();
                }
                if (foundErrorsKeepSearchingPane)
                {
                    foundErrorsKeepSearchingPane.gameObject.SetActive(true);
                }
                if (foundErrorsKeepSearchingLabel)
                {
                    // E.g. 3 found of 4 invalid gives 0.75, shown as "75.00%" in yellow; 4 of 4
                    // gives 1.0 and the done text with "100%"; anything at 99% or more counts as
                    // done.
                    var p = visit.Documents.FoundInvalidCount / (float)visit.Documents.InvalidCount;
                    var text = L18N.T("gm.cabin.found.errors.keep.searching.done", RichTexts.Colored(RichTexts.Bolded("100%"), Color.white));
                    if (p < 0.99f)
                    {
                        text = L18N.T("gm.cabin.found.errors.keep.searching.what", RichTexts.Colored(RichTexts.Bolded((p * 100).ToString("0.00") + "%"), Color.yellow));
                    }

                    // Any running text tween is killed before restarting, and the text is cleared,
                    // so the scramble effect with "01" characters replays over one second.
                    foundErrorsKeepSearchingLabel.DOKill();
                    foundErrorsKeepSearchingLabel.text = " ";
                    foundErrorsKeepSearchingLabel.DOText(text, 1f, true, ScrambleMode.All, "01").SetEase(Ease.Linear);
                }
            }
            else
            {
                if (foundErrorsPane)
                {
                    foundErrorsPane.gameObject.SetActive(false);
                }
                if (foundErrorsKeepSearchingPane)
                {
                    foundErrorsKeepSearchingPane.gameObject.SetActive(false);
                }
            }            
        }

        private void Update()
        {
            if (_activated)
            {
                if (UniInput.IsActionDown())
                {
                    // Every 2D collider under the cursor ray is collected; the loop keeps the hit
                    // whose transform has the largest z, and on ties the earlier hit.
                    var hits = Physics2D.GetRayIntersectionAll(Camera.main.ScreenPointToRay(UniInput.CursorPosition));
                    if (hits.Length > 0)
                    {
                        var toHit = hits[0];
                        foreach (var hit in hits)
                        {
                            if (hit.collider.transform.position.z > toHit.collider.transform.position.z)
                            {
                                toHit = hit;
                            }
                        }

                        if (debug)
                        {
                            EditorDebug.Log("Last compare hit: " + toHit.collider.gameObject.name);
                        }

                        // Only colliders carrying a ComparableArea react to the click.
                        if (toHit.collider.TryGetComponent(out ComparableArea comparable))
                        {
                            comparable.Compare();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns the scanner on: documents can no longer be dragged or selected, and clicks mark
        /// fields to compare instead.
        /// </summary>
        public void Activate()
        {
            if (!_activated)
            {
                if (TableConsoleView.Exists)
                {
                    TableConsoleView.Current.Command("scanner", L18N.T("game.cabin.console.on.arg"));
                }
                _activated = true;
                // The true argument includes inactive objects, so documents enabled later are also
                // locked.
                FindObjectsOfType<LeanDragTranslate>(true).ForEach(translate => translate.enabled = false);
                FindObjectsOfType<LeanSelectable>(true).ForEach(translate => translate.enabled = false);
                // Clear hides the found-errors panes, and RenderStats shows them again if this
                // visit already has finds.
                Clear();
                RenderStats();
                GM.Trigger("TableScanner", true);
                GM.Trigger("TableScanner-on", true);
                onActivate?.Invoke();
            }
        }

        /// <summary>
        /// Marks a target: the first goes left, the second right, and a third starts a new pair;
        /// marking a marked target unmarks it. Once both sides are marked the pair is judged: sides
        /// that can't be compared fail, two valid sides succeed, and a fake side is invalid. A fake
        /// field found for the first time on its document is a new typo and earns its award.
        /// </summary>
        public void MarkToCompare(ComparableTarget target)
        {
            if (target == null) return;

            // Example: marking A sets left, B sets right and judges A/B, marking C then gives left
            // C and right empty, and marking C again unmarks it.
            if (left != null && left.uid == target.uid) left = null;
            else if (right != null && right.uid == target.uid) right = null;
            else if (left == null) left = target;
            else if (right == null) right = target;
            else
            {
                left = target;
                right = null;
            }

            onMarkToCompare?.Invoke();
            if (left == null || right == null) return;

            if (!left.IsCompareWith(right))
            {
                onFailed?.Invoke();
                return;
            }

            var invalidTarget = GetInvalidTarget();
            if (invalidTarget == null)
            {
                onSuccess?.Invoke();
                return;
            }

            onInvalid?.Invoke();
            // A document target has no field and so finds no document; otherwise the first visit
            // document reporting that field invalid is used.
            var document = invalidTarget.field ? visit?.Documents.FirstOrDefault(it => it.IsInvalid(invalidTarget.field)) : null;
            if (document != null && document.SetFoundInvalid(invalidTarget.field.GetName(), true))
            {
                HandleNewTypo(invalidTarget);
            }
        }

        public void Deactivate()
        {
            if (_activated)
            {
                if (TableConsoleView.Exists)
                {
                    TableConsoleView.Current.Command("scanner", L18N.T("game.cabin.console.off.arg"));
                }                
                _activated = false;            
                FindObjectsOfType<LeanDragTranslate>(true).ForEach(translate => translate.enabled = true);
                FindObjectsOfType<LeanSelectable>(true).ForEach(translate => translate.enabled = true);
                // The pair is cleared after drag and select are re-enabled, so no stale marks
                // survive the next activation.
                Clear();
                GM.Trigger("TableScanner", false);
                GM.Trigger("TableScanner-off", false);
                onDeactivate?.Invoke();
            }                        
        }

        public void Clear()
        {
            left = null;
            right = null;
            onClear?.Invoke();
            if (foundErrorsPane)
            {
                foundErrorsPane.gameObject.SetActive(false);
                foundErrorsCounter.text = "0";
            }
            if (foundErrorsKeepSearchingPane)
            {
                foundErrorsKeepSearchingPane.gameObject.SetActive(false);
            }
            if (debug)
            {
                EditorDebug.Log("Clear comparable system.");
            }
        }
    }

    /// <summary>
    /// Either a single document field or a set of documents, depending on the constructor; the
    /// other stays null. value may be null.
    /// </summary>
    public class ComparableTarget
    {
        public readonly Transform context;
        public readonly string uid;
        public readonly StoryDocumentField field;
        public readonly StoryDocument[] documents;
        public readonly PersonaDocumentValue value;
        /// <summary>
        /// True only when a value exists and its kind is a fake one.
        /// </summary>
        public bool isInvalid => value != null && value.ValueKind.IsFake();

        /// <summary>
        /// Text before the first "::" in uid, e.g. "passport::name" gives "passport"; a uid without
        /// "::" gives null.
        /// </summary>
        public string group
        {
            get
            {
                if (!uid.Contains("::"))
                {
                    return null;
                }
                return uid.Substring(0, uid.IndexOf("::", System.StringComparison.Ordinal));
            }
        }

        public ComparableTarget(Transform context, string uid, StoryDocumentField field, PersonaDocumentValue value)
        {
            this.context = context;
            this.uid = uid;
            this.field = field;
            this.value = value;
        }

        public ComparableTarget(Transform context, string uid, StoryDocument[] documents, PersonaDocumentValue value)
        {
            this.context = context;
            this.uid = uid;
            this.documents = documents;
            this.value = value;
        }

        /// <summary>
        /// Field targets show the translated field name; document targets show their titles joined
        /// by commas; otherwise an empty string.
        /// </summary>
        public string ToShortString()
        {
            if (field)
            {
                return field.name.T();
            }

            if (documents != null && documents.Length > 0)
            {
                return string.Join(", ", documents.Select(document => document.Title));
            }

            return "";
        }

        /// <summary>
        /// Document targets give "Required."; a sprite value gives "[*]"; a null or empty value
        /// falls back to "value".
        /// </summary>
        public string ToValueString()
        {
            if (documents != null && documents.Length > 0)
            {
                return "Required.";
            }

            string value = "";
            if (this.value?.Value is Sprite)
            {
                value = "[*]";
            }
            else
            {
                value = $"{this.value?.Value}";
            }
            if (value == string.Empty)
            {
                value = "value";
            }
            return value;
        }
        
        public override string ToString()
        {
            var value = ToValueString();
            return field.name + ": " + value;
        }

        /// <summary>
        /// Two fields match if either declares the other comparable; a field and a document set
        /// match when the field allows comparing with documents; two document sets never match.
        /// </summary>
        public bool IsCompareWith(ComparableTarget other)
        {
            if (field != null && other.field != null)
            {
                return field.IsCompareWith(other.field) || other.field.IsCompareWith(field);
            }
            if (field == null && documents != null && other.field != null)
            {
                return other.field.CompareWithDocuments;
            }
            if (field != null && other.documents != null && other.field == null)
            {
                return field.CompareWithDocuments;
            }

            return false;
        }
    }
}

/*
 * Runs a table console: a rich-text log that echoes commands, shows progress dots and prints
 * comparison results, plus floating windows that display documents. When ComparableSystem reports
 * a new mark or a clear, UpdateUI compares its Left and Right with the cached pair. For each newly
 * marked target it flies a highlight sprite toward the console, prints the target's value and then
 * calls Compare. Compare gives a hint for a single marked field, or judges a pair as incorrect,
 * invalid or valid and refreshes the invalid-data counter and reward listing. A version stamp lets
 * only the latest update print and compare, and comparisons read the visit set by LoadVisit, so a
 * visit must be loaded first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.DataTypes.Story;
using App.Game;
using App.Systems;
using App.View;
using App.View.Table;
using Common.Audio;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.Unity;
using Common.Unity.Components;
using Common.Unity.Ext;
using Common.UX;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace App.BehaviourX.Table {
    /// <summary>
    /// Exists and Current resolve the scene's console through Dependency, so other code can reach
    /// it without holding a reference.
    /// </summary>
    public class TableConsoleView : AbstractComponent {
        [SerializeField]
        private StoryDocument computerDocument;
        [SerializeField]
        private StoryDocumentField[] documentFieldsOnTable;
        [SerializeField]
        private Color defaultColor = Colors.LightGray;
        [SerializeField]
        private GameObject validObject;
        [SerializeField]
        private GameObject invalidObject;
        [SerializeField]
        private GameObject incorrectObject;
        [SerializeField]
        private ScrollRect uiConsoleScrollView;
        [SerializeField]
        private TextMeshProUGUI uiConsoleText;
        /// <summary>
        /// Optional. It is visible only while the count is positive, and the number goes into a
        /// deep child named "Value".
        /// </summary>
        [SerializeField]
        private RectTransform uiCounter;
        [SerializeField]
        private TableDisplayWindow displayWindowPrefab;
        /// <summary>
        /// Used only when the item asks for no paddings and this prefab is assigned; otherwise the
        /// regular prefab is used.
        /// </summary>
        [SerializeField]
        private TableDisplayWindow displayWindowNoPaddingsPrefab;
        [SerializeField]
        private SFX windowShowSFX;
        [SerializeField]
        private SFX windowHideSFX;
        [Space]
        [SerializeField]
        private SFX markEffectSFX;
        [SerializeField]
        private SFX invalidSFX;
        [SerializeField]
        private SFX validSFX;
        [SerializeField]
        private SFX incorrectSFX;
        [Space]
        [SerializeField]
        private SFX consoleWriteSFX;

        public static bool Exists => Dependency.Exists<TableConsoleView>();
        public static TableConsoleView Current => Dependency.Get<TableConsoleView>();

        [SerializeField]
        private UnityEvent onInvalid = new UnityEvent();
        public UnityEvent OnInvalid => onInvalid;
        [SerializeField]
        private UnityEvent onValid = new UnityEvent();
        public UnityEvent OnValid => onValid;
        [SerializeField]
        private UnityEvent onIncorrect = new UnityEvent();
        public UnityEvent OnIncorrect => onIncorrect;
        [SerializeField]
        private UnityEvent onClear = new UnityEvent();
        public UnityEvent OnClear => onClear;

        public TableDisplayWindow DisplayWindowPrefab => displayWindowPrefab;

        /// <summary>
        /// Holds at most one open window per document. ShowWindow closes an existing window before
        /// storing the new one, and each window's OnClose handler removes its entry.
        /// </summary>
        private readonly IDictionary<StoryDocument, TableDisplayWindow> documentWindows =
            new Dictionary<StoryDocument, TableDisplayWindow>();

        /// <summary>
        /// SetCounter(0) hides the counter until LoadVisit supplies a real amount.
        /// </summary>
        private void Start() {
            var system = ComparableSystem.Current;
            system.OnMarkToCompare.AddListener(UpdateUI);
            system.OnClear.AddListener(UpdateUI);
            if (gameObject.TryGetComponent(out MouseListener mouseListener)) {
                mouseListener.WhenClick.AddListener(() => {
                });
            }
            SetCounter(0);
        }

        /// <summary>
        /// Mirrors the two subscriptions made in Start.
        /// </summary>
        private void OnDestroy() {
            ComparableSystem.Current.OnMarkToCompare.RemoveListener(UpdateUI);
            ComparableSystem.Current.OnClear.RemoveListener(UpdateUI);
        }

        public void Clear() {
            // Iterates a copy, so OnClose handlers that remove dictionary entries cannot disturb
            // the enumeration.
            documentWindows.Values.ToList().ForEach(window => {
                window.Close();
            });
            documentWindows.Clear();
            uiConsoleText.text = "";
            if (uiConsoleScrollView) {
                // (0, 1) scrolls the log back to the top; writing scrolls to (0, 0), the bottom.
                uiConsoleScrollView.normalizedPosition = new Vector2(0, 1);
            }
        }

        /// <summary>
        /// Example: a count of 3 shows the counter with "3", and 0 or a negative count hides it.
        /// </summary>
        public void SetCounter(int count) {
            if (uiCounter) {
                uiCounter.gameObject.SetActive(count > 0);
                if (uiCounter.transform.TryFindDeepChild("Value", out TextMeshProUGUI textMeshPro)) {
                    textMeshPro.text = count.ToString();
                }
            }
        }

        /// <summary>
        /// A null visit only resets the counter to 0. A non-null visit re-points renderers in open
        /// windows, ends any running dots, closes the pending line with " ok." and prints the
        /// reward info.
        /// </summary>
        public void LoadVisit(GamePersonaVisit visit) {
            this.visit = visit;
            SetCounter(visit?.InvalidDataAmount ?? 0);
            if (visit != null) {
                foreach (var window in documentWindows) {
                    window.Value.gameObject.GetComponentsInChildren<DocumentRenderer>()
                        .ForEach(documentRenderer => documentRenderer.StoryDocument = computerDocument);
                }
            }
            if (visit != null) {
                // Stops dots started by CommandWithProgress, so " ok." lands on the same open
                // command line.
                StopProgress();
                Write(" ok.", Color.cyan);
                WriteLn();
                if (Dependency.TryGet(out TableConsoleLineView lineView)) {
                    lineView.PrintLn(L18N.T("gm.start.checking.in.cabin.label"));
                }
                ShowVisitInfo();
            }
        }

        /// <summary>
        /// Picks the heading in this order: the work contract's title if there is a contract, else
        /// the "new award" label once any invalid data was found, else the plain award label. It
        /// then lists each reward item as a coloured type title and a bold white value, or prints
        /// one yellow line when the reward is empty.
        /// </summary>
        private void ShowVisitInfo() {
            if (visit != null) {
                var reward = visit.GetInspectReward(true);
                WriteLn();
                WriteLn(
                    visit.WorkContract != null ? L18N.T("visit.job.contract.what.label", visit.WorkContract.Spec.Title) :
                        visit.Documents.FoundInvalidCount > 0 ? L18N.T("visit.new.award.label") : L18N.T("visit.award.label")
                );
                if (reward.IsEmpty()) {
                    WriteLn($" {RichTexts.Colored(L18N.T("no.award.available.label"), Color.yellow)}");
                } else {
                    foreach (var item in reward) {
                        WriteLn($" {RichTexts.Colored(item.Type.Title, item.Type.ViewColor)}: {RichTexts.Colored(RichTexts.Bolded(item.ToString()), Color.white)}");
                    }
                }
                WriteLn();
            }
        }

        /// <summary>
        /// Spawns the document's implementation, which must carry a TableItem, and wraps it in a
        /// window. If no window can be made, the spawned object is destroyed and null is returned.
        /// </summary>
        public TableDisplayWindow ShowWindow(StoryDocument document, Vector2 position = default, Action onClose = null) {
            if (documentWindows.TryGetValue(document, out var window)) {
                window.Close();
            }

            var tableItem = Instantiate(document.Implementation, new Vector3(9999.0f, 9999.0f), Quaternion.identity)
                .GetComponent<TableItem>();
            tableItem.Document = document;
            tableItem.gameObject.GetComponentsInChildren<DocumentRenderer>().ForEach(documentRenderer => {
                documentRenderer.StoryDocument = computerDocument;
            });

            window = ShowWindow(tableItem, position);
            if (window == null) {
                Destroy(tableItem.gameObject);
                return null;
            }
            // The offset is subtracted with a negative y, so the window animates to half its
            // height above the console. For example, FullSize.y 4 gives a point 2 units above.
            window.AnimateIn(transform.position - new Vector3(0, -window.FullSize.y / 2, 0), null);

            // Cleans up in this order: the map entry, then the spawned item, then the caller's
            // callback.
            window.OnClose += () => {
                documentWindows.Remove(document);
                Destroy(tableItem.gameObject);
                onClose?.Invoke();
            };
            documentWindows[document] = window;

            // Renderers under the window itself are also re-pointed while a visit is loaded,
            // besides those on the spawned item.
            if (visit != null) {
                window.gameObject.GetComponentsInChildren<DocumentRenderer>()
                    .ForEach(documentRenderer => documentRenderer.StoryDocument = computerDocument);
            }

            return window;
        }

        public TableDisplayWindow ShowWindow(TableItem tableItem, Vector2 position = default) {
            // Returns null when the item has no chip display or no window prefab is assigned; the
            // document overload then destroys its spawned instance and returns null too.
            if (tableItem.ChipDisplay && displayWindowPrefab) {
                // The Vector2 position becomes a Vector3 with z 0 when passed to Instantiate.
                var window = Instantiate(tableItem.ChipWindowNoPaddings && displayWindowNoPaddingsPrefab ?
                        displayWindowNoPaddingsPrefab : displayWindowPrefab,
                    position, Quaternion.identity);
                if (windowShowSFX) {
                    windowShowSFX.PlayOnce();
                }
                window.Show(tableItem);
                // Only the hide sound is attached here; map and item cleanup belong to the
                // document overload.
                window.OnClose += () => {
                    if (windowHideSFX) {
                        windowHideSFX.PlayOnce();
                    }
                };
                return window;
            }
            return null;
        }

        /// <summary>
        /// Builds the localisation key from the lowercased command, for example "Compare" gives
        /// "game.cabin.console.compare.command", and appends the args joined by spaces. The line is
        /// left open and a light-gray bold dot is appended every 0.3 s until StopProgress.
        /// </summary>
        public void CommandWithProgress(string text, params string[] args) {
            Write("> ");
            Write(L18N.T("game.cabin.console." + text.ToLowerInvariant() + ".command"), Color.white);
            if (args is { Length: > 0 }) {
                Write(" ");
                Write(string.Join(" ", args));
            }
            StartProgress("<b>.</b>", 0.3f, Colors.LightGray);
        }

        /// <summary>
        /// Same output as CommandWithProgress, but the line is ended at once and no dots are
        /// started.
        /// </summary>
        public void Command(string text, params string[] args) {
            Write("> ");
            Write(L18N.T("game.cabin.console." + text.ToLowerInvariant() + ".command"), Color.white);
            if (args is { Length: > 0 }) {
                Write(" ");
                Write(string.Join(" ", args));
            }
            WriteLn();
        }

        public void Warning(string text) {
            WriteLn(text, Color.yellow);
        }

        public void Error(string text) {
            WriteLn(text, Color.red);
        }

        /// <summary>
        /// Wraps the text in a colour tag with a hex RGB value, so alpha is dropped; a null colour
        /// falls back to defaultColor.
        /// </summary>
        public void WriteLn(string text = "", Color? color = default) {
            color ??= defaultColor;
            text = $"<color=#{ColorUtility.ToHtmlStringRGB(color.Value)}>{text}</color>";
            uiConsoleText.text += text + "\n";
            if (consoleWriteSFX) {
                consoleWriteSFX.Play(uiConsoleText.gameObject);
            }
            // The scroll to the bottom is repeated 0.1 s later, so the log still ends at the
            // bottom after the grown text has been laid out.
            GM.AfterSeconds(0.1f, () => {
                if (uiConsoleScrollView) {
                    uiConsoleScrollView.normalizedPosition = new Vector2(0, 0);
                }
            });
            if (uiConsoleScrollView) {
                uiConsoleScrollView.normalizedPosition = new Vector2(0, 0);
            }
        }

        /// <summary>
        /// Same colouring and scrolling as WriteLn, but no newline and no write sound, so several
        /// calls can build one line.
        /// </summary>
        public void Write(string text, Color? color = default) {
            color ??= defaultColor;
            text = $"<color=#{ColorUtility.ToHtmlStringRGB(color.Value)}>{text}</color>";
            uiConsoleText.text += text;
            GM.AfterSeconds(0.1f, () => {
                if (uiConsoleScrollView) {
                    uiConsoleScrollView.normalizedPosition = new Vector2(0, 0);
                }
            });
            if (uiConsoleScrollView) {
                uiConsoleScrollView.normalizedPosition = new Vector2(0, 0);
            }
        }

        /// <summary>
        /// The symbol and colour appended on each progress tick; a null colour means defaultColor.
        /// </summary>
        private string _progressText = "-";
        private Color? _progressTextColor;

        private void CycleProgress() {
            Write(_progressText, _progressTextColor);
        }

        /// <summary>
        /// The first tick comes after one interval, not at once. Each call adds another repeating
        /// invoke, and StopProgress cancels all of them by method name.
        /// </summary>
        public void StartProgress(string text, float intervalTime = 0.2f, Color? color = default) {
            _progressText = text;
            _progressTextColor = color;
            InvokeRepeating(nameof(CycleProgress), intervalTime, intervalTime);
        }

        public void StopProgress() {
            CancelInvoke(nameof(CycleProgress));
        }

        private void Flash(GameObject obj) {
            obj.SetActive(true);
            if (obj.TryGetComponent(out Image image)) {
                image.DOFade(0.0f, 0.25f).SetLoops(3).OnComplete(() => {
                    image.DOFade(1.0f, 0.1f);
                }).Play();
            }
            var textMeshPros = obj.GetComponentsInChildren<TextMeshProUGUI>();
            foreach (var one in textMeshPros) {
                one.DOFade(0.0f, 0.25f).SetLoops(3).OnComplete(() => {
                    one.DOFade(1.0f, 0.1f);
                }).Play();
            }
        }

        /// <summary>
        /// Prints a green result in the log and, when a TableConsoleLineView is registered, a bold
        /// green result line there as well.
        /// </summary>
        public void MarkValid() {
            if (validSFX) {
                validSFX.Play(gameObject);
            }
            WriteLn(L18N.T("game.cabin.console.matched"), Color.green);
            if (Dependency.TryGet(out TableConsoleLineView lineView)) {
                lineView.PrintLn(L18N.T("game.cabin.console.match.result", RichTexts.Bolded(RichTexts.Colored(L18N.T("game.cabin.console.matched"), Color.green))));
            }
        }

        /// <summary>
        /// Same as MarkValid, in red, with the "not matched" text.
        /// </summary>
        public void MarkInvalid() {
            if (invalidSFX) {
                invalidSFX.Play(gameObject);
            }
            WriteLn(L18N.T("game.cabin.console.not.matched"), Color.red);
            if (Dependency.TryGet(out TableConsoleLineView lineView)) {
                lineView.PrintLn(L18N.T("game.cabin.console.match.result", RichTexts.Bolded(RichTexts.Colored(L18N.T("game.cabin.console.not.matched"), Color.red))));
            }
        }

        /// <summary>
        /// Same pattern in yellow, routed through Warning.
        /// </summary>
        public void MarkIncorrect() {
            if (incorrectSFX) {
                incorrectSFX.Play(gameObject);
            }
            Warning(L18N.T("game.cabin.console.incorrect.comparison"));
            if (Dependency.TryGet(out TableConsoleLineView lineView)) {
                lineView.PrintLn(L18N.T("game.cabin.console.match.result", RichTexts.Bolded(RichTexts.Colored(L18N.T("game.cabin.console.incorrect.comparison"), Color.yellow))));
            }
        }

        /// <summary>
        /// Runs at the start of every UpdateUI, from Compare whenever the pair is not complete, and
        /// when the last mark is cleared.
        /// </summary>
        private void MarkNone() {
            incorrectObject.SetActive(false);
            invalidObject.SetActive(false);
            validObject.SetActive(false);
            onClear?.Invoke();
        }

        private void Compare() {
            // Exactly one side marked: give a hint about that field instead of judging.
            if (left != null && right == null || right != null && left == null) {
                var target = left ?? right;
                var field = target.field;
                // A scanner-dependent field cannot be hinted until the ComparableSystem is
                // activated.
                if (field.ScannerDependent && Dependency.TryGet<ComparableSystem>(out var system) && !system.Activated) {
                    if (Dependency.TryGet(out TableConsoleLineView lineView)) {
                        lineView.PrintLn(RichTexts.Colored(L18N.T("game.cabin.console.scanner.not.activated.for.field"), Color.yellow));
                    }
                } else {
                    // Counts visit fields that are this field or comparable with it. Example: a
                    // field that appears once in the visit documents, with nothing comparable,
                    // gives 1 and "nothing to compare". If it is also in documentFieldsOnTable, it
                    // gives 2 and the field's hint or the generic prompt.
                    var amount = visit.Documents.AllFields.Count(field1 => field1 == field || field.IsCompareWith(field1));
                    if (documentFieldsOnTable.Contains(field)) {
                        amount += 1;
                    }
                    if (amount <= 1) {
                        if (Dependency.TryGet(out TableConsoleLineView lineView)) {
                            lineView.PrintLn(RichTexts.Colored(L18N.T("game.cabin.console.nothing.to.compare"), Color.yellow));
                        }
                    } else {
                        if (Dependency.TryGet(out TableConsoleLineView lineView)) {
                            var hint = field.Hint;
                            lineView.PrintLn(RichTexts.Colored(
                                !string.IsNullOrEmpty(hint) ? hint : L18N.T("game.cabin.console.find.field.to.compare"),
                                Color.cyan
                            ));
                        }
                    }
                }
            }
            // Comparability is checked first. Only a comparable pair is then judged invalid if
            // either side is invalid, else valid.
            if (left != null && right != null) {
                if (!right.IsCompareWith(left)) {
                    MarkIncorrect();
                    onIncorrect?.Invoke();
                } else {
                    if (right.isInvalid || left.isInvalid) {
                        // The visit records the found invalid data, then the counter and reward
                        // listing are refreshed from the visit.
                        visit.TriggerFoundInvalidData(left, right);
                        SetCounter(visit.InvalidDataAmount);
                        MarkInvalid();
                        onInvalid?.Invoke();
                        ShowVisitInfo();
                    } else {
                        MarkValid();
                        onValid?.Invoke();
                        ShowVisitInfo();
                    }
                }
            } else {
                // Also reached after a single-mark hint, so a lone mark always clears the result
                // objects.
                MarkNone();
            }
        }

        private void UpdateUI() {
            // Prints " - name: value". Hidden values become asterisks matching their length,
            // capped at 30: a 12-character value gives 12 stars and a 45-character value gives 30.
            // Other values are cut by Truncate(30).
            Action CreateUpdateUi(ComparableTarget target) {
                return () => {
                    Write(" - " + target.ToShortString() + ": ");
                    if (target.field && target.field.HiddenValue) {
                        WriteLn(new string('*', Mathf.Min(target.ToValueString().Length, 30)), Color.white);
                    } else {
                        WriteLn(target.ToValueString().Truncate(30), Color.white);
                    }
                };
            }

            MarkNone();
            var system = ComparableSystem.Current;
            var newLeft = system.Left;
            var newRight = system.Right;
            // A target counts as changed only if it was neither previous side, so moving a mark
            // between sides (A left becoming A right) replays no effect.
            var leftChanged = newLeft != left && newLeft != right;
            var rightChanged = newRight != right && newRight != left;
            // Bumping the version makes older, unfinished highlight tweens skip their print and
            // Compare.
            version += 1;
            // Exactly one side marked: echo the compare command before the target's value is
            // printed.
            if (newLeft == null && newRight != null || newRight == null && newLeft != null) {
                Command("compare");
            }
            // Only an animated, changed target leads to Compare, from its tween's completion. If
            // both sides change, Compare runs once per finished tween. An unchanged target just
            // reprints its value.
            UpdateUI(version, newLeft, leftChanged, CreateUpdateUi(newLeft));
            UpdateUI(version, newRight, rightChanged, CreateUpdateUi(newRight));
            // Stored before any tween finishes, so Compare, run later from the callbacks, sees the
            // new pair.
            left = newLeft;
            right = newRight;
            // Tracks whether any mark exists; clearing the last one hides the result objects
            // again.
            if (!opened && (newLeft != null || newRight != null)) {
                opened = true;
            } else if (opened && newLeft == null && newRight == null) {
                opened = false;
                MarkNone();
            }
        }

        /// <summary>
        /// The pair from the previous UpdateUI, used for change detection and by Compare.
        /// </summary>
        private ComparableTarget left;
        private ComparableTarget right;
        private uint version;

        private GamePersonaVisit visit;

        private bool opened;

        private readonly Inject<global::Game.GameFaker> faker;
        private readonly Inject<GameUniverse> universe;

        /// <summary>
        /// Does nothing for a null target. Without the effect it prints at once, but only if the
        /// version is still current.
        /// </summary>
        private void UpdateUI(uint version, ComparableTarget target, bool withEffect = true, Action onShown = null) {
            if (target != null) {
                if (withEffect) {
                    if (markEffectSFX != null) {
                        markEffectSFX.Play(gameObject);
                    }
                    var localCenter = Vector2.zero;
                    var size = Vector2.one;
                    // A collider gives a world-size box centred on its offset; a RectTransform
                    // gives its rect converted by PixelToRelative; anything else gets a 1x1 box.
                    if (target.context.TryGetComponent(out Collider2D collider)) {
                        localCenter = collider.offset;
                        size = collider.bounds.size;
                    } else if (target.context.TryGetComponent(out RectTransform rectTransform)) {
                        size = rectTransform.rect.size.PixelToRelative();
                    }
                    // A temporary square sprite covers the target, then shrinks to 0.3 scale while
                    // flying to the console over 0.6 s.
                    var effectObj = new GameObject("effectObj");
                    effectObj.transform.parent = transform;
                    effectObj.transform.position = target.context.position + (Vector3)localCenter;


                    var spriteRenderer = effectObj.AddComponent<SpriteRenderer>();
                    spriteRenderer.sharedMaterial = Deps.ViewConfiguration.Get.DefaultSpriteMaterial;
                    spriteRenderer.sortingLayerName = "UI";
                    spriteRenderer.sortingOrder = 9999;
                    spriteRenderer.sprite = Deps.ViewConfiguration.Get.Square4X4Sprite;
                    spriteRenderer.color = Deps.ViewConfiguration.Get.ComparableAreaColor;
                    effectObj.transform.localScale = size;
                    effectObj.transform.DOScale(0.3f, 0.6f).SetEase(Ease.InCubic);
                    // opened still holds the state before this update, so the first mark after
                    // everything was cleared flies to 2 units above the console.
                    effectObj.transform.DOMove(transform.position + (opened ? Vector3.zero : Vector3.up * 2), 0.6f)
                        .SetEase(Ease.InCubic).OnComplete(() => {
                            // Stale callbacks skip printing and Compare but still destroy their
                            // effect object.
                            if (version == this.version) {
                                onShown?.Invoke();
                            }
                            Destroy(effectObj, 0.05f);
                            if (version == this.version) {
                                Compare();
                            }
                        }).Play();
                } else {
                    if (version == this.version) {
                        onShown?.Invoke();
                    }
                }
            }
        }
    }
}

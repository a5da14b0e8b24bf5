/*
 * Displays one technology node, either as a list item or as a tree node. Its GameTech comes from
 * the item's value or, failing that, from data passed to SetTreeNodeData. Start picks the data and
 * renders once. Update then copies spec, unlocked, can-research, researching and researching
 * points into observables every frame and re-renders the whole view when any of them changes.
 * Render toggles the locked, hidden-locked, researchable and researching groups, sets the progress
 * slider, and rewires the button so that clicking a researchable, unlocked or in-progress tech
 * selects it in the parent GameTechTreeView.
 */
using App.DataTypes.Tech;
using App.Game.Tech;
using Common;
using Common.Ext;
using Common.Types;
using Common.UX;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.Unity.Views;
using Common.View;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace App.View.Game
{
    [UseInjectionOnlyInEditor(WithoutEventBinding = true)]
    public class GameTechView : ListViewItemView, ITreeNodeView
    {
        [SerializeField]
        [Member("Title")]
        private TMP_Text uiTitle = null;

        [SerializeField]
        [Member("LockedHidden")]
        private RectTransform[] uiLockedHidden = null;

        [SerializeField]
        [Member("Locked")]
        private RectTransform[] uiLocked = null;

        [SerializeField]
        [Member("CanResearch")]
        private RectTransform[] uiCanResearch = null;

        [SerializeField]
        [Member("Researching")]
        private RectTransform uiResearching = null;

        [SerializeField]
        [Member("Researching.Progress")]
        private Slider uiResearchingSlider = null;

        [SerializeField]
        [Member("Image.Modifiers")]
        private ListView modifiers = null;

        [SerializeField]
        [Autowired(AutowiredType.Self)]
        private Tooltip tooltip = null;

        /// <summary>
        /// Set only in Start, and Update returns early while it is null.
        /// </summary>
        private GameTech Data { get; set; }

        /// <summary>
        /// Filled by SetTreeNodeData, and used only when the item value is not a GameTech.
        /// </summary>
        private ITreeNodeData NodeData { get; set; }

        private ObservableValue<TechSpec> tech;
        private ObservableValue<bool> unlocked;
        private ObservableValue<bool> canResearch;
        private ObservableValue<bool> researching;
        private ObservableValue<int> researchingPoints;

        private void Start()
        {
            var data = Item?.Value as GameTech;

            if (data != null)
            {
                Data = data;
                Render();
            }
            else
            {
                var nData = NodeData as GameTech;

                if (nData != null)
                {
                    Data = nData;
                    Render();
                }
            }
        }

        private void Update()
        {
            if (Data == null) return;
            // The first pass after data is set always renders, because the observables are still
            // being created.
            var doRender = tech == null || unlocked == null || canResearch == null;

            if (tech == null) tech = new ObservableValue<TechSpec>(Data.Spec);
            if (unlocked == null) unlocked = new ObservableValue<bool>(Data.IsUnlocked);
            if (canResearch == null) canResearch = new ObservableValue<bool>(Data.IsCanResearch);
            if (researching == null) researching = new ObservableValue<bool>(Data.IsResearching);
            if (researchingPoints == null) researchingPoints = new ObservableValue<int>(Data.ResearchingPoints);

            // Each Set result is OR-ed in, so one true result is enough to trigger a single
            // Render.
            doRender |= tech.Set(Data.Spec);
            doRender |= unlocked.Set(Data.IsUnlocked);
            doRender |= canResearch.Set(Data.IsCanResearch);
            doRender |= researching.Set(Data.IsResearching);
            doRender |= researchingPoints.Set(Data.ResearchingPoints);

            if (doRender) Render();
        }

        private void Render()
        {
            Initialize();

            if (uiTitle) uiTitle.text = Data.Spec.Title;
            if (tooltip) tooltip.TextGetter = () => Data.ToRichText();

            // Tags the node with a highlight code made from "TreeTech-" plus the spec name.
            Utils.GetComponentOrCreate<HighlightElement>(gameObject).Code = "TreeTech-" + Data.Spec.name;

            // Both locked groups need a locked tech that cannot be researched yet. The plain group
            // also needs a non-hidden spec, and the hidden group needs the tech not to be
            // researching.
            uiLocked?.ForEach(it => it.gameObject.SetActive(Data.IsLocked && !Data.IsCanResearch && !Data.Spec.Hidden));
            uiLockedHidden?.ForEach(it => it.gameObject.SetActive(Data.IsLocked && !Data.IsCanResearch && !Data.IsResearching));
            uiCanResearch?.ForEach(it => it.gameObject.SetActive(Data.IsCanResearch));

            uiResearching.gameObject.SetActive(Data.IsResearching);

            uiResearchingSlider.minValue = 0;
            // The slider runs from zero to the tech's complexity, and its value is the researching
            // points.
            uiResearchingSlider.maxValue = Data.GetComplexity();
            uiResearchingSlider.value = Data.ResearchingPoints;

            if (modifiers)
            {
                // Repeats the modifier icon ModifierAmount times.
                modifiers.SetItemsRepeated(new ListViewItem(Data.Spec.ModifierIcon), Data.Spec.ModifierAmount);
            }

            if (TryGetComponent(out Button button))
            {
                // Render runs on every change, so old listeners are cleared first; without that
                // each render would add another Select call.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() =>
                {
                    // Clicks on locked techs that cannot be researched are ignored.
                    if (Data.IsCanResearch || Data.IsUnlocked || Data.IsResearching)
                    {
                        GetComponentInParent<GameTechTreeView>().Select(Data);
                    }
                });
            }
        }

        public void SetTreeNodeData(ITreeNodeData nodeData)
        {
            NodeData = nodeData;
        }
    }
}

/*
 * TabPaneItem pairs a tab button with a content panel. Show turns the panel on, rebuilds its
 * layout immediately, and makes a child named "CloseButton" hide it. TabPaneUI keeps the tabs; on
 * Start it gives each one the shared root, copies selected and unselected styling from the first
 * two tab buttons when no sprites are set, and wires each button to Select with its index. Start
 * then selects tab 0, or no tab. Select hides and restyles every other tab that has content, then
 * shows and restyles the chosen tab when its index is in range.
 */
using System;
using System.Collections.Generic;
using Common.Ext;
using Common.Unity.Components;
using Common.Unity.Ext;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Common.UX
{
    [Serializable]
    public class TabPaneItem
    {
        public string Name => name;
        public Button Button => button;
        public RectTransform Content => content;

        [SerializeField]
        private string name;
        [SerializeField]
        private Button button;
        [SerializeField]
        private RectTransform content;

        /// <summary>
        /// Assigned by TabPaneUI.Start; until then it is null and Show skips the root rebuild.
        /// </summary>
        internal RectTransform rootContent;
        
        public void Show()
        {
            if(Content != null)
            {
                Content.gameObject.SetActive(true);
                // The layout is forced right after activation so the panel has its final sizes in
                // the current frame rather than after the next layout pass.
                if (rootContent)
                    LayoutRebuilder.ForceRebuildLayoutImmediate(rootContent);
                LayoutRebuilder.ForceRebuildLayoutImmediate(Content);
                if(content.TryFindDeepChild<Button>("CloseButton", out var closeButton))
                {
                    // Clearing first keeps repeated Show calls from adding Hide more than once,
                    // but it also removes any other listeners on that button.
                    closeButton.onClick.RemoveAllListeners();
                    closeButton.onClick.AddListener(Hide);
                }
            }
        }
        
        public void Hide()
        {
            if(Content != null)
            {
                Content.gameObject.SetActive(false);
            }
        }
    }
    
    public class TabPaneUI : MonoBehaviour
    {
        [SerializeField]
        private RectTransform rootContent;
        /// <summary>
        /// When true, Select shows and hides content but never changes the button sprites or
        /// colours.
        /// </summary>
        [SerializeField]
        private bool optionsDisabled;
        [SerializeField]
        private Sprite selectedButtonSprite;
        [SerializeField]
        private Color selectedTextColor;
        [SerializeField]
        private Sprite unselectedButtonSprite;
        [SerializeField]
        private Color unselectedTextColor;
        [SerializeField]
        private List<TabPaneItem> tabs = new List<TabPaneItem>();
        [SerializeField]
        private bool availableNoTabSelected;

        /// <summary>
        /// Not serialized; both stay white unless Start reads a colour from a tab button's Image.
        /// </summary>
        private Color selectedImageColor = Color.white;
        private Color unselectedImageColor = Color.white;
        
        /// <summary>
        /// -1 means nothing is selected; only an in-range Select changes it.
        /// </summary>
        private int selectedIndex = -1;

        public List<TabPaneItem> Tabs => tabs;
        
        void Start()
        {
            tabs.ForEach(item => item.rootContent = rootContent);
            
            // When no sprite is set, tab 0 is read as the selected look and tab 1 as the
            // unselected look, so the prefab must show them in those states. Each button sampled
            // here must have a TextMeshProUGUI child.
            if (!selectedButtonSprite)
            {
                if (tabs.Count > 0 && tabs[0].Button != null)
                {
                    selectedButtonSprite = tabs[0].Button.image.sprite;
                    selectedTextColor = tabs[0].Button.GetComponentInChildren<TextMeshProUGUI>().color;

                    if (tabs[0].Button.TryGetComponent<Image>(out var buttonImage))
                        selectedImageColor = buttonImage.color;
                }
            }

            if (!unselectedButtonSprite)
            {
                if (tabs.Count > 1 && tabs[1].Button != null)
                {
                    unselectedButtonSprite = tabs[1].Button.image.sprite;
                    unselectedTextColor = tabs[1].Button.GetComponentInChildren<TextMeshProUGUI>().color;

                    if (tabs[1].Button.TryGetComponent<Image>(out var buttonImage))
                        unselectedImageColor = buttonImage.color;
                }
            }
                
            var ind = 0;
            foreach (var tabPaneItem in tabs)
            {
                // The copy gives each lambda its own index; capturing ind itself would make every
                // button select tabs.Count.
                int index1 = ind;
                if(tabPaneItem.Button != null)
                {
                    tabPaneItem.Button.onClick.AddListener(() => Select(index1));
                    // Each tab button also gets a UICursorChanger set to the hand cursor.
                    tabPaneItem.Button.gameObject.GetComponentOrCreate<UICursorChanger>().CursorKind = CursorKind.Hand;
                }
                ind++;
            }


            // Select(-1) hides every tab that has content and selects none.
            if (availableNoTabSelected)
            {
                Select(-1);
            }
            else
            {
                Select(0);
            }
        }

        /// <summary>
        /// Picks the first tab whose Name matches; an unknown name leaves the selection unchanged.
        /// </summary>
        public void SelectByName(string nm)
        {
            var ind = 0;
            foreach (var tabPaneItem in tabs)
            {
                if (tabPaneItem.Name == nm)
                {
                    Select(ind);
                    break;
                }
                ind++;
            }
        }

        public void Select(int index)
        {
            var ind1 = 0;
            foreach (var tabPaneItem in tabs)
            {
                // Tabs without Content are skipped, so their buttons are never restyled as
                // unselected.
                if (ind1 != index && tabPaneItem.Content != null)
                {
                    tabPaneItem.Hide();
                    if (tabPaneItem.Button != null && !optionsDisabled)
                    {
                        tabPaneItem.Button.image.sprite = unselectedButtonSprite;
                        tabPaneItem.Button.GetComponentInChildren<TextMeshProUGUI>().color = unselectedTextColor;
                        if (tabPaneItem.Button.TryGetComponent<Image>(out var buttonImage))
                                buttonImage.color = unselectedImageColor;
                    }
                }

                ind1++;
            }

            // An out-of-range index, such as -1, leaves every tab hidden.
            if (index <= tabs.Count - 1 && index >= 0 && tabs.Count > 0)
            {
                selectedIndex = index;

                tabs[selectedIndex].Show();

                if (tabs[selectedIndex].Button != null && !optionsDisabled)
                {
                    tabs[selectedIndex].Button.image.sprite = selectedButtonSprite;
                    tabs[selectedIndex].Button.GetComponentInChildren<TextMeshProUGUI>().color = selectedTextColor;
                    if (tabs[selectedIndex].Button.TryGetComponent<Image>(out var buttonImage))
                        buttonImage.color = selectedImageColor;
                }
            }
        }
    }
}

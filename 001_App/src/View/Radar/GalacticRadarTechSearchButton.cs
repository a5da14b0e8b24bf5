/*
 * Drives a button that opens the tech window for the tech that unlocks the "Galactic Radar"
 * element. Start creates three observers: one resolves the root tech from Dependency and stores
 * the matching tech in needTech, and the other two watch that tech's researching and unlocked
 * flags. Update polls all three every frame. Their callbacks re-render the button's
 * interactability, click handler, tooltip and label.
 */
using Common;
using Common.DI;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.Unity.Views;
using Common.View;
using App.Game.Tech;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using L18N = Common.Types.L18N;
using GameTech = App.Game.Tech.GameTech;

namespace App.View.Radar
{
    [UseInjectionOnlyInEditor]
    [RequireComponent(typeof(Button))]
    public class GalacticRadarTechSearchButton : AbstractComponent
    {
        private ObservableValue<GameTech?>? obsRootTech;
        private ObservableValue<bool>? obsResearching;
        private ObservableValue<bool>? obsIsUnlocked;

        /// <summary>
        /// Stays null while no root tech is registered or no tech unlocks the element.
        /// </summary>
        GameTech? needTech;
        
        void Start()
        {
            obsRootTech = ObservableValue<GameTech?>.Create(
                () => Dependency.TryGet(out GameTech value) ? value : null,
                RenderRootTech
            );
            
            // These read needTech at each poll, so they follow whichever tech the latest
            // RenderRootTech stored.
            obsResearching = ObservableValue<bool>.Create(
                () => needTech?.IsResearching == true,
                _ => Render()
            );
            
            obsIsUnlocked = ObservableValue<bool>.Create(
                () => needTech?.IsUnlocked == true,
                _ => Render()
            );
        }
        
        private void Update()
        {
            obsRootTech?.Update();
            obsResearching?.Update();
            obsIsUnlocked?.Update();
        }

        private void Render()
        {
            var button = GetComponent<Button>();
            // Clicking is possible only when a tech was found, which is what lets the click
            // handler dereference needTech.
            button.interactable = needTech != null;

            button.onClick.SetSingleListener(() =>
            {
                Windows.ShowByTemplate("Tech", needTech!);
            });
            if (TryGetComponent(out Tooltip tooltip))
            {
                tooltip.TextGetter = () => needTech?.ToRichText();
            }

            var text = button.GetComponentInChildren<TMP_Text>();
            if (text)
            {
                // Label priority is researching, then researched, then the plain research prompt,
                // which also covers a null needTech.
                if (needTech?.IsResearching == true)
                {
                    text.text = L18N.T("tech.state.researching.title");
                }
                else if (needTech?.IsUnlocked == true)
                {
                    text.text = L18N.T("tech.state.researched.title");
                }
                else
                {
                    text.text = L18N.T("button.research");
                }
            }
        }

        void RenderRootTech(GameTech? value)
        {
            // Every root tech change redoes the search and then renders.
            needTech = value?.FindTechByUnlockElement("Galactic Radar");

            Render();
        }
    }
}

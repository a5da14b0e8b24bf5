/*
 * Shows one persona visit as a row in the audit view. Awake pairs a getter on Data with a render
 * method for each shown property, such as race, name, action, place, work contract, resources and
 * the inspect tag. Update calls Update on every pair each frame, so the row keeps following
 * whatever visit Data currently holds. A null Data gives null or false from every getter.
 */
using Common.Types;
using Common.UX;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Views;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using App.DataTypes;
using App.DataTypes.Story;
using App.Game;
using static App.Game.GameSpaceStation;
using App.Game.Work;
using App.BehaviourX;

namespace App.View.Audit
{
    [UseInjectionOnlyInEditor]
    public class VisitOneAuditView : AbstractComponent
    {
        [SerializeField, Autowired] private Common.Tooltip tooltip;        
        [SerializeField, Member("InspectTag")] private Transform inspectTag;
        [SerializeField, Member("RaceIcon")] private Image raceIcon;
        [SerializeField, Member("RaceName")] private TMP_Text raceName;
        [SerializeField, Member("WorkContract")] private TMP_Text workContract;
        [SerializeField, Member("Name")] private TMP_Text fullName;
        [SerializeField, Member("Action")] private TMP_Text action;
        [SerializeField, Member("Place")] private TMP_Text place;
        [SerializeField, Member("Resources")] private TMP_Text resources;     
        
        /// <summary>
        /// Assigned from outside; may be null.
        /// </summary>
        public GamePersonaVisit Data { get; set; }
        
        private ObservableValue<AlienRace> obsRace;
        private ObservableValue<string> obsFullName;
        private ObservableValue<string> obsAction;
        private ObservableValue<string> obsPlace;
        private ObservableValue<StationBlockInfo> obsStationBlock;
        private ObservableValue<GameWorkContract> obsWorkContract;
        private ObservableValue<GameResources> obsResources;
        private ObservableValue<bool> obsCanInspect;

        protected override void Awake()
        {
            base.Awake();
            if (tooltip)
            {
                // The tooltip text is built from Data when it is requested, not cached here.
                tooltip.TextGetter = () => Data?.ToRichText();
            }
            
            obsResources = ObservableValue<GameResources>.Create(() => Data?.Resources, RenderResources);
            obsWorkContract = ObservableValue<GameWorkContract>.Create(() => Data?.WorkContract, RenderWorkContract);
            obsRace = ObservableValue<AlienRace>.Create(() => Data?.Race, RenderRace);
            // Story characters show their character title instead of the persona's full name.
            obsFullName = ObservableValue<string>.Create(() =>
            {
                if (Data?.IsCharacter ?? false)
                {
                    return Data?.Character.Title;
                }

                return Data?.FullName;
            }, RenderFullName);
            
            obsStationBlock = ObservableValue<StationBlockInfo>.Create(() => Data?.StationBlock, RenderPlace);
            // An activated session with a goal gives the "now" label with the session title, or
            // else the block's inspected title; any other goal gives the "going to" label; without
            // a goal the result is null.
            obsAction = ObservableValue<string>.Create(() =>
            {
                if (Data == null)
                {
                    return null;
                }

                if (Data.Session.Activated)
                {
                    if (Data.CurrentTarget?.Goal != null)
                    {
                        var place = Data.Session.Title ?? Data.StationBlock.GetInspectedTitle();
                        return L18N.T("visit.now.what.label", Data.CurrentTarget.Goal.Configuration.ActivatedTitle,
                            place.Colored(Colors.LightGray));  
                    }
                }

                if (Data.CurrentTarget?.Goal != null)
                {
                    return L18N.T("visit.goingto.what.label", Data.CurrentTarget.Goal.Configuration.Title.Colored(Colors.LightGray));  
                }
                
                return null;
            }, RenderAction);
            
            // The inspect tag is shown only when the visit can be inspected; a null Data hides it.
            obsCanInspect = ObservableValue<bool>.Create(() => Data?.IsCanToInspect ?? false, (value) =>
            {
                if (inspectTag)
                {
                    inspectTag.gameObject.SetActive(value);
                }
            });
        }

        private void RenderResources(GameResources value)
        {
            if (value == null)
            {
                resources.text = "";
                return;
            }
            
            // Patience is shown only for visitor species; when a visitor has no patience resource
            // the text keeps its previous value.
            if (obsRace?.Value.Species.Data.IsVisitor ?? false)
            {
                if (value.TryGet(StoryResource.Patience, out var patience))
                {
                    resources.text = patience.Link();
                }                                    
            }
            else
            {
                resources.text = "";
            }
        }
        
        private void RenderWorkContract(GameWorkContract value)
        {
            if (workContract)
            {
                // The contract label is hidden and emptied when there is no contract.
                workContract.gameObject.SetActive(value != null);
                if (value != null)
                {
                    workContract.text = L18N.T("gm.coworker.salary.what.label", value.Link().Bolded(), value.Salary.ToRichText());
                }
                else
                {
                    workContract.text = "";
                }                                
            }
        }

        private void Update()
        {
            // The pairs are created in Awake; the null-conditionals cover frames before Awake has
            // run.
            obsRace?.Update();
            obsFullName?.Update();
            obsAction?.Update();
            obsStationBlock?.Update();
            obsCanInspect?.Update();
            obsWorkContract?.Update();
            obsResources?.Update();
        }
        
        private void RenderRace(AlienRace value)
        {
            // A null race hides the icon; otherwise SetNativeSize sizes the image to the new
            // sprite.
            raceIcon.sprite = value == null ? null : value.Icon;
            raceIcon.gameObject.SetActive(value != null);
            raceIcon.SetNativeSize();
            if (raceName != null)
            {
                raceName.text = value == null ? null : value.Species.Name;
            }
        }

        private void RenderFullName(string value)
        {
            fullName.text = value ;
        }

        private void RenderAction(string value)
        {
            action.text = value;
        }

        private void RenderPlace(StationBlockInfo value)
        {                                    
            // The place label is switched off here while its text is still updated; a null block
            // or title falls back to the unknown-place text.
            place.gameObject.SetActive(false);
            place.text = value?.Title ?? L18N.T("gm.unknown.place");
        }
    }
}

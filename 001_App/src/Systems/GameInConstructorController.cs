/*
 * Runs the character editor screen. On arrival it loads the protagonist's current look into the
 * constructor. Saving, by the button or by exiting, makes the edited persona the protagonist's
 * look, returns to the previous screen with "home" as fallback, and grants achievements by save
 * count.
 */
using App.BehaviourX;
using App.Game;
using App.Game.Achievement;
using App.View;
using Common.DI;
using Common.GFX;
using Common.Types;
using Common.Unity.Attributes;
using Common.UX;
using Common.View;
using UnityEngine;
using static Common.Ext.Utils;

namespace App.Systems
{
    public class GameInConstructorController : AbstractGameScreenController
    {
        [SerializeField] private CharacterConstructController characterConstructController;
        // Dependencies
        private readonly Inject<GameUniverse> universe;
        private readonly Inject<Navigator> navigator;
        // Locals
        private bool onNavigated;
        /// <summary>
        /// Counts saves for this controller instance only. The first two saves grant
        /// "the_imposter", the third grants "who_am_i" unless it is already achieved, and later
        /// saves grant "the_imposter" again.
        /// </summary>
        private int saveAttempts;

        public override bool NextDayLocked => true;
        public override bool UniversePaused => true;

        [OnAction("SaveButton")]
        private void OnSave()
        {
            // The edited persona, views and all, becomes the protagonist's look.
            var persona = characterConstructController.ExtractPersona();
            if (persona != null && Dependency.TryGet<GameProtagonist>(out var protagonist))
            {
                // The persona takes over the protagonist's Visit before the old result is disposed
                // and the visit is switched over to the persona.
                persona.Visit = protagonist.Visit;
                protagonist.Visit.Result?.Dispose();
                protagonist.Visit.ToUnknown(persona);
            }
            Navigator.Current.NavigatePrevious("home");
            saveAttempts++;
            Deps.AchievementManager.OnExists((AchievementManager instance) =>
            {
                if (saveAttempts >= 3 && !instance.IsAchieved("who_am_i"))
                {
                    instance.Achieve("who_am_i");
                }
                else
                {
                    instance.Achieve("the_imposter");
                }
            });
        }

        public override void OnNavigate(NavigatorScreen previous)
        {
            base.OnNavigate(previous);
            // Without a registered protagonist, the constructor keeps whatever it last showed.
            if (Dependency.TryGet<GameProtagonist>(out var protagonist))
            {
                onNavigated = true;
                var result = protagonist.Visit.Result;
                characterConstructController.Change(result.Race, result.Character, result.Params);
            }
        }

        /// <summary>
        /// Leaving this screen always saves.
        /// </summary>
        protected override void ToExit() => OnSave();
    }
}

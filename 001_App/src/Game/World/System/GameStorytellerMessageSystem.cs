/*
 * Shows storyteller messages one at a time through a single assigned view. On each low-priority
 * render tick, unless a message is open, it walks GameStorytellerMessage components and takes one
 * off its entity. It then pauses the universe and locks hot keys and focus messages under this
 * system's name. The view's OnClose callback reverses each of these steps and clears busy. While
 * no view is assigned, components stay in the world.
 */
using App.Game;
using App.Game.World.Component;
using App.View.Emailbox;
using Common;
using Common.Ext;
using UnityEngine;

namespace App.Game.World.System
{
    [CreateAssetMenu(fileName = "GameStorytellerMessageSystem", menuName = "GameWorld/System/GameStorytellerMessageSystem")]
    public class GameStorytellerMessageSystem : GameWorldSystem
    {
      
        public override GameWorldSystemKind TickKind => GameWorldSystemKind.RENDER_LOW_PRIORITY;
        
        public StorytellerMessageView View { get; set; }
        
        /// <summary>
        /// True from the moment a message is shown until the view calls OnClose.
        /// </summary>
        private bool busy;

        protected override void Tick(GameWorld gameWorld)
        {
            if (busy)
            {
                return;
            }
            gameWorld.EachComponent<GameStorytellerMessage>(EachMessage);
        }
        
        private bool EachMessage(GameStorytellerMessage component, GameWorldEntity entity)
        {
            if (!View)
            {
                return false;
            }
            // busy is set during this same pass, so later components in the pass are skipped and
            // stay queued.
            if (busy)
            {
                return false;
            }
            entity.RemoveAndDestroyIfEmpty(component);
        
            busy = true;
            // The universe is unpaused on close only if this Pause call returned true; a missing
            // universe counts as not paused.
            bool paused = Deps.Universe.GetOrDefault?.Pause(false) ?? false;
            
            GameController.LockHotKeys(nameof(GameStorytellerMessageSystem));
            GameWorld.Get().GetSystem<GameFocusMessageSystem>()?.Lock(nameof(GameStorytellerMessageSystem));

            // The callback is installed before Message is assigned, so it is already in place when
            // the view receives the message.
            View.OnClose = () =>
            {
                busy = false;
                if (paused)
                {
                    Deps.Universe.GetOrDefault?.Unpause();    
                }
                GameWorld.Get().GetSystem<GameFocusMessageSystem>()?.Unlock(nameof(GameStorytellerMessageSystem));
                GameController.UnlockHotKeys(nameof(GameStorytellerMessageSystem));
            };
            View.Message = component;

            return true;
        }
    }
}

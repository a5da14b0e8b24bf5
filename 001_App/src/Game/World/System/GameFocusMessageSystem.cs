/*
 * Turns GameFocusMessage components into on-screen focus messages, each shown once. Each tick
 * every component is visited. While the universe is paused, components that do not ignore the
 * pause stay in place for a later tick. Otherwise a message is built and shown through the
 * dispatcher with flashing or plain text, an auto-done time and a click handler. The component is
 * then removed, and its entity is destroyed if it is left empty.
 */
using App.Game.World.Component;
using App.View.UX;
using Common;
using Common.DI;
using Common.Unity;
using UnityEngine;

namespace App.Game.World.System
{
    [CreateAssetMenu(fileName = "GameFocusMessageSystem", menuName = "GameWorld/System/GameFocusMessageSystem")]
    public class GameFocusMessageSystem : GameWorldSystem
    {
        public override GameWorldSystemKind TickKind => GameWorldSystemKind.RENDER_LOW_PRIORITY_BACKGROUND;

        protected override void Tick(GameWorld gameWorld)
        {
            gameWorld.EachComponent<GameFocusMessage>(this.EachMessage);
        }

        private bool EachMessage(GameFocusMessage component, GameWorldEntity entity)
        {
            // A missing universe counts as not paused.
            if (Deps.Universe.GetOrDefault?.IsPaused == true && !component.PauseIgnored)
                return true;
            
            Dispatcher.InvokeAsync(() =>
            {
                var message = FocusMessage.Create();
                if (component.Flashing)
                {
                    message.WithFlashingText( component.BeforeText, component.Text);
                }
                else
                {
                    message.WithText(component.Text);
                }
                
                message.AutoDone(component.Time);
                message.OnClick(component.OnClick);
                message.Show();
            });
            
            // Removed right after queuing the message, so the next tick does not queue it again.
            entity.Remove(component);
            entity.DestroyIfEmpty();
            return true;
        }
    }
}

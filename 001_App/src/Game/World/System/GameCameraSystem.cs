/*
 * Each tick, shows or hides the GameObject of every GameShowingInCamera component, depending on
 * whether its transform position is inside the main camera's view.
 */
using App.Game.World.Component;
using Common.Ext;
using UnityEngine;

namespace App.Game.World.System
{
    [CreateAssetMenu(fileName = "GameCameraSystem", menuName = "Game/World/System/GameCameraSystem")]
    public class GameCameraSystem : GameWorldSystem
    {
        protected override void Tick(GameWorld gameWorld)
        {
            // Read once per tick and shared by every component.
            var viewCamera = Camera.main;
            
            gameWorld.EachComponent<GameShowingInCamera>((component, entity) => 
            {
                var tr = component.Transform;
                tr.gameObject.SetActive(viewCamera.InCameraView(tr.position));
             
                return true;
            });
        }
    }
}

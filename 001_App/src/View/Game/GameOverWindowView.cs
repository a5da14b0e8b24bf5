/*
 * A game-over window component whose result handler leaves the game and loads the scene named
 * Menu.
 */
using Common.Unity;
using Common.Unity.Attributes;
using Common.View;
using UnityEngine;

namespace App.View.Game
{
    public class GameOverWindowView : AbstractComponent
    {
        [Autowired] private WindowContentTemplate template;

        public void OnResultHandle()
        {
            Systems.MainMenuController.LoadScene("Menu");
        }
    }
}

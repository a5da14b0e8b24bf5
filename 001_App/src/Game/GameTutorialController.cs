using App.Debug;
using App.DB;
using App.DB.Catalogs.Tutorial;
using App.Game.Ctx;
using App.Game.Settings;
using App.System;
using App.View.Controllers;
using App.View.Gameplay.Character;
using App.View.Gameplay.Tutorial;
using App.View.UX;
using Common.DI;
using Common.UX.Base;
using Common.Unity.Views;
using Common.Unity.Windows;
using Common.View;
using Common.XType;
using UnityEngine;

namespace App.Game
{
    /// <summary>
    /// Holds no state or behaviour; attaching it has no effect on the tutorial.
    /// </summary>
    public class GameTutorialController : MonoBehaviour
    {
    }
}

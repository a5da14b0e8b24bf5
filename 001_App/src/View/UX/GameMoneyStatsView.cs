/*
 * Declares a component that takes all of its behaviour from UIProtagonistValue and adds no
 * members.
 */
using Common.DI;
using Common.Unity.Attributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace App.View.UX
{
    public class GameMoneyStatsView : UIProtagonistValue
    {
    }
}

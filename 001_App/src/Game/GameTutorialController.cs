/*
 * Empty MonoBehaviour component with no fields or behaviour.
 */
using App.DB;
using App.View.UX;
using Common.DI;
using Common.Unity.Views;
using Common.View;
using UnityEngine;

namespace App.Game
{
    public class GameTutorialController : MonoBehaviour
    {
    }
}

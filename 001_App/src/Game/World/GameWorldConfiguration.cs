/*
 * Unity asset listing the system assets that a GameWorld clones, in array order, when built from
 * it.
 */
namespace App.Game.World
{
    [UnityEngine.CreateAssetMenu(fileName = "GameWorldConfiguration", menuName = "GameWorld/Configuration")]
    public class GameWorldConfiguration : UnityEngine.ScriptableObject
    {
        [UnityEngine.SerializeField] private GameWorldSystem[] systems;

        public GameWorldSystem[] Systems => systems;
    }
}

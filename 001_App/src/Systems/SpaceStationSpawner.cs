/*
 * Creates a copy of the view prefab at this object's position with identity rotation, parented to
 * this transform, and returns it.
 */
using UnityEngine;
using App.View.Space;

namespace App.Systems
{
    public class SpaceStationSpawner : MonoBehaviour
    {
        [SerializeField]
        private SpaceStationView view;

        public SpaceStationView Spawn()
        {
            var clone = Instantiate(this.view, transform.position, Quaternion.identity, transform);
            
            return clone;
        }
    }
}

/*
 * Marks a child for the auto configuration with a uid that replaces the generated one, and with an
 * empty flag.
 */
using UnityEngine;

namespace View {
    public class PersonaConstructorConfigurationItem : MonoBehaviour {
        [SerializeField] private string customUid;
        [SerializeField] private bool empty;

        public string CustomUid => this.customUid;
        public bool Empty => this.empty;
    }
}

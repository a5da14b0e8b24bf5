/*
 * Links a story document to the fields that are always valid for it and to two prefabs, a main
 * implementation and a preview, as an editor-created asset.
 */
using App.DataTypes.Story;
using UnityEngine;

namespace DataTypes {
    [CreateAssetMenu(fileName = "Doc Custom", menuName = "Alien Race/Document Custom", order = 7)]
    public class AlienRaceDocumentCustom : ScriptableObject {
        [SerializeField] private StoryDocument document;
        [SerializeField] private StoryDocumentField[] alwaysValidFields;
        [SerializeField] private GameObject implementation;
        [SerializeField] private GameObject implementationPreview;

        public StoryDocument Document => document;
        public StoryDocumentField[] AlwaysValidFields => alwaysValidFields;
        public GameObject Implementation => implementation;
        public GameObject ImplementationPreview => implementationPreview;
    }
}

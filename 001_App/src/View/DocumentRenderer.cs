/*
 * Fills a document view from a PersonaDocument: field renderers anywhere under this object,
 * inactive ones included, receive the values of the fields they name. Comparable areas get either
 * a field value or an original/fake verdict on the persona's documents. Passing null hides the
 * field renderers instead. The last applied document is kept so another renderer can copy it.
 */
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.BehaviourX.Table;
using Common.DI;
using Common.Ext;
using App.DataTypes.Story;
using App.Game;
using Game;
using UnityEngine;

namespace App.View {

	public class DocumentRenderer : MonoBehaviour {
		[SerializeField]
		StoryDocument storyDocument;

		[SerializeField]
		bool cached;

		public StoryDocument StoryDocument {
			get => storyDocument;
			set => storyDocument = value;
		}

		public bool Cached {
			get => cached;
			set => cached = value;
		}

		/// <summary>
		/// Last document passed to Apply, read by the overload that copies from another renderer.
		/// </summary>
		PersonaDocument value;

		Inject<GameUniverse> universe;

		/// <summary>
		/// Does nothing when the source has no document, so it never clears this view.
		/// </summary>
		public void Apply(DocumentRenderer documentRenderer) {
			if (documentRenderer.value != null) {
				Apply(documentRenderer.value);
			}
		}

		public void Apply(PersonaDocument personaDocument) {
			value = personaDocument;

			// Several renderers may show the same field, so renderers are grouped in lists keyed
			// by field name.
			IDictionary<string, List<DocumentFieldRenderer>> fieldRenderers = new Dictionary<string, List<DocumentFieldRenderer>>();

			GetComponentsInChildren<DocumentFieldRenderer>(true).ForEach(fieldRenderer => {
				                                                             fieldRenderers.GetOrCreate(fieldRenderer.StoryDocumentField.name).Add(fieldRenderer);
			                                                             }
			);
			
			if (personaDocument != null) {
				GetComponentsInChildren<ComparableArea>(true).ForEach(area => {
					                                          if (area.StoryDocumentField) {
						                                          // This local value is the document's value for the
						                                          // area's field, not the renderer's stored document.
						                                          var value = personaDocument.GetValue(area.StoryDocumentField.name);
						                                          if (value.Value != null)
							                                          area.Apply(this, value, personaDocument.Type);
					                                          }
					                                          else if (area.CheckDocuments) {
						                                          // The document check counts only the documents this
						                                          // area lists that are also required for the
						                                          // persona's race; the value is original when the visit
						                                          // holds them, fake otherwise.
						                                          var storyDocuments = universe.Get.FindRequiredDocumentsFor(personaDocument.Persona.Race);
						                                          var result = personaDocument.Persona.Visit.Documents.Has(
							                                          area.StoryDocuments.Where(document => storyDocuments.Contains(document)).ToArray());
						                                          area.Apply(this, new PersonaDocumentValue(personaDocument, result ? GameFakerValueKind.ORIGINAL : GameFakerValueKind.FAKE), personaDocument.Type);
					                                          }
				                                          }
				);

				// Only fields of the document's type are pushed; renderers named after other
				// fields keep their previous content.
				foreach (var field in personaDocument.Type.Fields) {
					if (fieldRenderers.ContainsKey(field.name)) {
						fieldRenderers[field.name].ForEach(fieldRenderer => fieldRenderer.Apply(personaDocument.GetValue(field.name)));
					}	
				}
			}
			else {
				// Areas are left as they were; only field renderers are hidden.
				foreach (var (_, list) in fieldRenderers) {
					foreach (var fieldRenderer in list) {
						fieldRenderer.Hide();
					}
				}
			}
		}
	}

}

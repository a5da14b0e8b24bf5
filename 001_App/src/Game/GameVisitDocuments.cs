/*
 * Collects the documents a persona presents during one visit, creates them through GameFaker and
 * decides which field values are faked. Add queues requested document types in pending, and
 * Actualize turns them into PersonaDocument objects once the owner visit has a result with a race
 * and a faker is registered; calls made too early leave the queue for a later Actualize. MakeTypos
 * then overwrites a random choice of fields with fake values, and the counts, reward and validity
 * checks read those values back from each document. Dispose destroys the documents' table views
 * and empties both lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Trait;
using Common;
using Common.DI;
using Common.Ext;
using Common.Unity.Ext;
using Game;
using UnityEngine;

namespace App.Game
{
    public partial class GameVisitDocuments : IEnumerable<PersonaDocument>
    {
        public int Count => documents.Count;
        /// <summary>
        /// Sums the fields the player has marked as found across all documents.
        /// </summary>
        public int FoundInvalidCount => this.Sum(document => document.FoundInvalidCount);
        public int InvalidCount => this.Sum(document => document.InvalidCount);

        private readonly GamePersonaVisit owner;
        private readonly Inject<GameUniverse> universe;

        /// <summary>
        /// A field shared by several documents appears once per document here; AllUniqueFields
        /// drops the repeats with Distinct, which compares by Equals.
        /// </summary>
        public StoryDocumentField[] AllFields => this.SelectMany(it => it.GetTypedFields()).ToArray();
        public StoryDocumentField[] AllUniqueFields => this.SelectMany(it => it.GetTypedFields()).Distinct().ToArray();

        private readonly List<PersonaDocument> documents = new List<PersonaDocument>();

        public GameVisitDocuments(GamePersonaVisit owner)
        {
            this.owner = owner;
        }

        public GameVisitDocuments(GamePersonaVisit owner, IEnumerable<PersonaDocument> documents)
        {
            this.owner = owner;
            this.documents.AddRange(documents);
        }

        /// <summary>
        /// Sums every document's reward, then scales it by the AWARD_EFFECT factors of the
        /// protagonist's visit nature when a protagonist exists and of the given context's nature;
        /// the owner's own nature is only applied when it is passed as context.
        /// </summary>
        public GameResources CalculateReward(GamePersonaVisit context = null)
        {
            GameResources result = new GameResources {AutoFix = false};
            this.ForEach(document => result.Inc(document.CalculateReward()));
            Deps.Protagonist.OnExists(instance =>
            {
                result.ApplyEffectFactors(instance.Visit.Nature.FindEffectFactors(PersonaTraitEffectKind.AWARD_EFFECT));
            });
            if (context != null)
            {
                result.ApplyEffectFactors(context.Nature.FindEffectFactors(PersonaTraitEffectKind.AWARD_EFFECT));
            }
            return result;
        }

        public void Remove(PersonaDocument document)
        {
            documents.Remove(document);
        }

        /// <summary>
        /// Requested documents wait here until the visit has its persona and a faker exists.
        /// </summary>
        private readonly List<StoryDocument> pending = new List<StoryDocument>();

        /// <summary>
        /// Generates the requested document (by Type, or by Name from the story) without typos;
        /// a document the visit already holds or waits for is not added twice.
        /// </summary>
        public void Add(PersonaDocumentRequest request)
        {
            // An explicit Type wins over Name; when the story universe is not registered the
            // lookup yields null and the request is logged and ignored.
            var type = request.Type ? request.Type : Deps.StoryUniverse.GetOrDefault?.GetDocument(request.Name);
            if (!type)
            {
                Debug.LogError($"Document '{request.Name}' is not found to add to visit {owner}");
                return;
            }

            // A type already generated or already queued is skipped, so repeated requests never
            // produce duplicate documents.
            if (Has(type) || pending.Contains(type)) return;
            pending.Add(type);
            Actualize();
        }

        /// <summary>
        /// Generates the documents still waiting, once the visit has its persona (with its race).
        /// </summary>
        public void Actualize()
        {
            // Returns without touching the queue when the owner has no result or race yet, when
            // nothing is queued, or when no GameFaker is registered, so the same call can simply
            // be repeated later.
            if (!owner.Result?.Race || pending.Count == 0 || !Dependency.TryGet(out GameFaker faker)) return;
            // Each queued type is generated once, in the order it was requested, and the queue is
            // cleared only after all have been added.
            documents.AddRange(pending.Select(type => faker.GenerateDocument(type, owner)));
            pending.Clear();
        }

        /// <summary>
        /// Rewrites one field of one document with a fake value of one of three kinds and returns
        /// the faker's answer, which callers treat as whether the field was faked.
        /// </summary>
        private bool MakeFieldInvalid(KeyValuePair<PersonaDocument, StoryDocumentField> combination)
        {
            return Deps.Faker.Get.GenerateDocumentField(
                combination.Key, 
                owner, 
                combination.Value,
                GameFakerValueKind.FAKE,
                GameFakerValueKind.SIMILAR_FAKE,
                GameFakerValueKind.VERY_SIMILAR_FAKE);
        }

        /// <summary>
        /// Tries the document's fields in random order, skipping fields that are always valid for
        /// the owner's race and fields already invalid, and stops at the first one the faker
        /// manages to fake; false means none could be faked.
        /// </summary>
        private bool MakeSomeFieldInvalid(PersonaDocument document)
        {
            foreach (StoryDocumentField randomField in document.Type.Fields.Randomized())
            {
                if (!document.Type.IsAlwaysValid(randomField, owner.Race) && !document.IsInvalid(randomField.name))
                {
                    if (Deps.Faker.Get.GenerateDocumentField(
                            document,
                            owner,
                            randomField,
                            GameFakerValueKind.FAKE,
                            GameFakerValueKind.SIMILAR_FAKE,
                            GameFakerValueKind.VERY_SIMILAR_FAKE)
                    )
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void MakeTypos()
        {
            PersonaRequestInvalidLevel invalidLevel = owner.InvalidLevel;
            MakeTypos(invalidLevel);
        }

        /// <summary>
        /// Any level other than VALID is handled the same way here; only the random draws decide
        /// how many fields become fake and how they are chosen.
        /// </summary>
        public void MakeTypos(PersonaRequestInvalidLevel invalidLevel)
        {
            if (invalidLevel == PersonaRequestInvalidLevel.VALID)
            {
                return;
            }
            
            int documentCount = documents.Count;
            
            int typoCount = 0;
            // With one document, or with a 55% chance, exactly one typo is made; otherwise the
            // list repeats 2 four times and 3 twice, so with an even pick two typos are the
            // likeliest and four the rarest.
            if (GameRandom.Default.IsTrue(0.55f) || documentCount == 1)
            {
                typoCount = 1;
            }
            else
            {
                typoCount = GameRandom.Default.OneOf(2, 2, 2, 2, 3, 3, 4);
            }

            // In 85% of cases typos are chosen by field: the list holds every non-always-valid
            // field of every document, so a field shared by two documents appears twice and is
            // more likely to be drawn.
            if (GameRandom.Default.IsTrue(0.85f))
            {
                StoryDocumentField[] fields = documents
                    .SelectMany(it => it.Type.Fields.Where(field => !it.Type.IsAlwaysValid(field, owner.Race)))
                    .Randomized()
                    .ToArray();

                // A failed field raises typoCount so the loop moves on to the next field instead
                // of losing a typo, while fields.Length still bounds it. Example: typoCount 2 and
                // the first field fails in every document, so typoCount becomes 3 and fields 1 and
                // 2 are tried.
                for (int i = 0; i < typoCount && i < fields.Length; i++)
                {
                    StoryDocumentField field = fields[i];

                    // Only documents that carry this field and do not treat it as always valid for
                    // the race are candidates, tried in random order until one accepts the fake.
                    PersonaDocument[] docs = documents
                        .Where(it => it.Type.HasField(field))
                        .Where(it => !it.Type.IsAlwaysValid(field, owner.Race))
                        .Randomized()
                        .ToArray();

                    bool valid = false;
                    foreach (PersonaDocument document in docs)
                    {
                        var combination = new KeyValuePair<PersonaDocument, StoryDocumentField>(document, field);
                        if (MakeFieldInvalid(combination))
                        {
                            valid = true;
                            break;
                        }
                    }

                    if (!valid)
                    {
                        typoCount++;
                    }
                }
            }
            else
            {
                // Otherwise the shuffled list holds document and field pairs, and each pair the
                // faker cannot fake likewise raises typoCount so the next pair is tried.
                KeyValuePair<PersonaDocument, StoryDocumentField>[] fields = documents
                    .SelectMany(it => it.Type.Fields
                        .Where(field => !it.Type.IsAlwaysValid(field, owner.Race)).Select(field => 
                            new KeyValuePair<PersonaDocument, StoryDocumentField>(it, field)
                        )).Randomized().ToArray();
                
                for (int i = 0; i < typoCount && i < fields.Length; i++)
                {
                    bool valid = MakeFieldInvalid(fields[i]);
                    if (!valid)
                    {
                        typoCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Throws when no document of that name exists; without a registered GameFaker the call
        /// does nothing.
        /// </summary>
        public void SetFieldInvalid(string document, StoryDocumentField field)
        {
            PersonaDocument doc = Get(document);
            if (doc == null)
            {
                throw new Exception($"Document '{document}' is not found in visit to set field invalid");
            }

            if (Dependency.TryGet(out GameFaker instance))
            {
                instance.GenerateDocumentField(
                    doc, 
                    owner, 
                    field, 
                    GameFakerValueKind.SIMILAR_FAKE, 
                    GameFakerValueKind.VERY_SIMILAR_FAKE, 
                    GameFakerValueKind.FAKE);
            }
        }

        /// <summary>
        /// Stores the given value and marks it ORIGINAL only when it equals the value the faker
        /// fetches for this field, owner and document type; any other value is stored as
        /// SIMILAR_FAKE and so counts as invalid. Example: if the fetched value is 42, passing 42
        /// stays valid and passing 41 becomes a typo.
        /// </summary>
        public void SetField(string document, StoryDocumentField field, object value)
        {
            PersonaDocument doc = Get(document);
            if (doc == null)
            {
                throw new Exception($"Document '{document}' is not found in visit to set field invalid");
            }

            if (Dependency.TryGet(out GameFaker instance))
            {
                PersonaDocumentValue random = instance.FetchFieldValue(field, owner, doc.Type);
                doc.SetValue(
                    field.name,
                    new PersonaDocumentValue(value, Equals(random.Value, value) ? 
                        GameFakerValueKind.ORIGINAL : 
                        GameFakerValueKind.SIMILAR_FAKE)
                );
            }
        }
        
        public PersonaDocument Get(StoryDocument type)
        {
            return documents.FirstOrDefault(it => it.Type == type);
        }
        
        public PersonaDocument Get(string name)
        {
            // When several documents share a name, the first one added is returned.
            return documents.FirstOrDefault(document => document.Type.GetName() == name);
        }

        public bool IsNotEmpty()
        {
            return documents.Count > 0;
        }

        public bool Has(StoryDocument storyDocument)
        {
            return documents.Any(document => document.Type == storyDocument);
        }

        /// <summary>
        /// An empty array returns true.
        /// </summary>
        public bool Has(StoryDocument[] storyDocuments)
        {
            foreach (StoryDocument storyDocument in storyDocuments)
            {
                if (!Has(storyDocument))
                {
                    return false;
                }
            }

            return true;
        }

        public bool HasAny()
        {
            return documents != null && documents.Count > 0;
        }

        /// <summary>
        /// Valid when no document holds a fake value, so an empty collection counts as all valid;
        /// IsAnyInvalid below returns the opposite answer.
        /// </summary>
        public bool IsAllValid()
        {
            foreach (PersonaDocument document in this)
            {
                if (document.GetFields().Any(document.IsInvalid))
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsAnyInvalid()
        {
            foreach (PersonaDocument document in this)
            {
                if (document.GetFields().Any(document.IsInvalid))
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerator<PersonaDocument> GetEnumerator()
        {
            return documents.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Destroys each document's large and small table views immediately, skipping views already
        /// destroyed, then empties both the generated and the still-queued documents.
        /// </summary>
        public void Dispose()
        {
            foreach (PersonaDocument document in this)
            {
                if (document.View)
                {
                    GameObject.DestroyImmediate(document.View.gameObject);
                }

                if (document.ViewSmall)
                {
                    GameObject.DestroyImmediate(document.ViewSmall.gameObject);
                }
            }
            documents.Clear();
            pending.Clear();
        }
    }
}

/*
 * Builds a layered 2D alien character from sprite parts defined by a race's constructor data, with
 * optional overrides from a story character whose race matches. The character can also be rendered
 * into a sprite. Randomize or RandomizeVariant fills a PersonaResultParams of variant indices from
 * one seeded Unity.Mathematics.Random, then Create reads those indices to spawn body, head, eyes,
 * ears, nose, mouth, facial hair and extra pieces as child objects, each tinted through a
 * SpriteRecolor. Scored parts add to running female and funny tallies, which become the persona's
 * scores and also decide facial hair during the build. The spawner keeps state between calls,
 * including race, character, params, seed, the generator, and the persona and head transforms of
 * the latest build, so later part builders rely on earlier ones having run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.View.Space;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story;
using App.Game;
using App.GFX;
using UnityEngine;
using Common;
using Common.Ext;
using Common.GFX;
using Common.Types;
using Common.Unity.Ext;
using DataTypes;
using global::View;
using global::Systems;
using App.View;
using Unity.Mathematics;
using FaceEyeView = App.View.FaceEyeView;

namespace App.Systems
{
    public class PersonaSpawner : MonoBehaviour
    {
        [SerializeField] private Outliner outliner;
        [SerializeField] private AlienRace race;
        [SerializeField] private StoryCharacter character;
        /// <summary>
        /// Starting value for the generator. Start and the Seed setter rebuild random from it, so
        /// editing this field alone while running does not reseed the draws.
        /// </summary>
        [SerializeField] private uint seed;
        [SerializeField] private Camera photoCamera;
        [SerializeField] private UIQuotePopup photoQuoteUI;
        /// <summary>
        /// When set, Randomize uses the midpoint of the species height range instead of drawing a
        /// random height.
        /// </summary>
        [SerializeField] private bool heightConstantly;
        /// <summary>
        /// On hair facial sets marked GenderDependent, lets facial hair appear even when the
        /// running female score says the persona is not male.
        /// </summary>
        [SerializeField] private bool genderLess;
        [SerializeField] private SpriteMaskInteraction spriteMaskInteraction;
        [SerializeField] private SpeechView speechView;
        /// <summary>
        /// Written by each Create as the average Female value over scored parts, and exposed
        /// through FemaleScore; funnyScore below is averaged the same way.
        /// </summary>
        [SerializeField] private float femaleScore = 0;
        [SerializeField] private float funnyScore = 0;
        [SerializeField] private bool autoMakePhoto = true;
        private Transform persona;
        private Transform headTransform;
        /// <summary>
        /// Variant indices and offsets that Create turns into parts. Randomize and RandomizeVariant
        /// overwrite it, and GenerateWithParams builds from it as is.
        /// </summary>
        [SerializeField] private PersonaResultParams @params;
        /// <summary>
        /// Every random draw in this class comes from this one generator, so for a given seed the
        /// result depends on the exact order of the draws.
        /// </summary>
        private Unity.Mathematics.Random random;

        /// <summary>
        /// Running tallies for the build in progress, reset at the start of each Create. _partCount
        /// counts every part passed to AddScore and is the divisor for both averages.
        /// </summary>
        private float _femaleScore;
        private float _funnyScore;
        private float _partCount;

        public uint Seed
        {
            get => seed;
            // Besides storing the value, the setter restarts the generator, so the next draws
            // repeat for the same seed.
            set
            {
                seed = value;
                random = new Unity.Mathematics.Random(seed);
            }
        }

        public PersonaResultParams Params
        {
            get => @params;
            set => @params = value;
        }

        public bool GenderLess
        {
            get => genderLess;
            set => genderLess = value;
        }

        public float FemaleScore => femaleScore;

        public float FunnyScore => funnyScore;

        public AlienRace Race
        {
            get => race;
            set => race = value;
        }

        public StoryCharacter Character
        {
            get => character;
            set => character = value;
        }

        /// <summary>
        /// Uses the character's RaceCustomFaces only when the character belongs to the current race
        /// and has that override; otherwise the race constructor's faces. It is evaluated on each
        /// read, so changing race or character takes effect at once.
        /// </summary>
        private AlienRaceFaces faces
        {
            get
            {
                if (character != null && character.Race == race && character.RaceCustomFaces != null)
                {
                    return character.RaceCustomFaces;
                }

                return race.Constructor.Faces;
            }
        }

        /// <summary>
        /// Same override rule as faces: the character's RaceCustomBody applies only for a matching
        /// race, otherwise the constructor's Body.
        /// </summary>
        private AlienRaceBody body
        {
            get
            {
                if (character != null && character.Race == race && character.RaceCustomBody != null)
                {
                    return character.RaceCustomBody;
                }

                return race.Constructor.Body;
            }
        }

        private void Start()
        {
            random = new Unity.Mathematics.Random(seed);
        }

        /// <summary>
        /// Renders result.View once through photoCamera and turns part of the camera's target
        /// texture into a sprite, then schedules an update of the quote popup. The view's position
        /// and active state are put back right after the render.
        /// </summary>
        public Sprite MakePhoto(PersonaResult result, Action onDone = null)
        {
            Sprite sprite = null;
            // With no constructor Conf, returns null at once without touching the camera and
            // without calling onDone.
            if (result.Race.Constructor.Conf == null)
            {
                return null;
            }

            Execution.LogTime($"Make self photo of {result.Race.name} ({result.Seed})", () =>
            {
                Common.Unity.Dispatcher.Invoke(() =>
                {
                    if (photoCamera)
                    {
                        int ppu = VectorExtension.PixelPerUnit;
                        // The view is moved to a fixed point snapped to the pixel grid, and the
                        // camera is set at that point shifted 100 units toward negative z, with
                        // the camera position snapped again.
                        Vector2 pos = new Vector2(-1100, -1100).SnapTo(ppu);
                        Vector3 camPos = ((Vector3)pos + new Vector3(0, 0, -100)).SnapToPixel();
                        photoCamera.transform.position = camPos;
                        Vector2 quotePosition = Vector2.zero;
                        // The active state and position are saved first because the view must be
                        // active at the photo point only for the Render call and is restored right
                        // after it.
                        bool state = result.View.activeSelf;
                        Vector3 oldPos = result.View.transform.position;
                        GameObject view = result.View;
                        view.transform.position = pos;
                        view.gameObject.SetActive(true);
                        photoCamera.Render();
                        result.View.transform.position = oldPos;
                        result.View.SetActive(state);

                        /* Screen shot */
                        Texture2D texture =
                            photoCamera.targetTexture.ToTexture2D(new Vector2Int(2, 0), new Vector2Int(120, 120));
                        texture.filterMode = FilterMode.Point;
                        if (view != result.View)
                        {
                            DestroyImmediate(view);
                        }
                        /* Apply */

                        sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
                            new Vector2(0.5f, 0.5f), ppu);
                        sprite.name = "[generated]";
                        if (photoQuoteUI != null)
                        {
                            photoQuoteUI.GetComponent<Canvas>().worldCamera = Camera.main;
                            photoQuoteUI.TargetPosition = quotePosition;
                            // The popup's UpdateUI call is delayed by 0.1 seconds through a
                            // coroutine on this component, after its canvas camera and target
                            // position are set.
                            StartCoroutine(Utils.SetTimeout(() =>
                            {
                                photoQuoteUI.UpdateUI();
                            }, 0.1f));
                        }
                        // onDone runs once the render work is done, and it also runs when no photo
                        // camera is set, so callers get a callback either way.
                        onDone?.Invoke();
                    }
                    else
                    {
                        onDone?.Invoke();
                    }
                });
            }, 3000);
            
            // Returns whatever the dispatched callback stored in sprite. It stays null when there
            // is no photo camera or when the callback has not run by this point.
            return sprite;
        }

        private void Clear()
        {
        }

        /// <summary>
        /// Builds from the current params without drawing new ones and shows the result at the
        /// spawner's position.
        /// </summary>
        public PersonaResult GenerateWithParams()
        {
            Clear();
            var result = Create(transform, false);
            result.ShowAt(transform.position);
            return result;
        }

        /// <summary>
        /// Rerolls params and builds. Draws continue from the generator's current state, so two
        /// calls give different personas unless the seed is set again in between.
        /// </summary>
        public void GenerateBySeed()
        {
            Clear();
            var result = Create(transform);
            result.ShowAt(transform.position);
        }
        
        public PersonaResult GenerateByRandomSeed()
        {
            // Takes a fresh seed from GameRandom, stores it in the seed field and rebuilds the
            // generator from it. The int-to-uint cast wraps negatives, so -1 becomes 4294967295.
            random = new Unity.Mathematics.Random(this.seed = (uint) GameRandom.Default.Range(int.MinValue, int.MaxValue));
            Clear();
            var result = Create(transform);
            result.ShowAt(transform.position);
            return result;
        }

        /// <summary>
        /// Main build. It first applies any custom race, character, params, seed or gender flag to
        /// the spawner's own fields and rerolls params when randomize is true. It then creates the
        /// hierarchy, computes scores, and wraps everything in a PersonaResult whose controller
        /// points back to it, all inside Common.Unity.Dispatcher.Apply.
        /// </summary>
        public PersonaResult Create(Transform spawnPoint = null, bool randomize = true, AlienRace customRace = null,
            StoryCharacter customCharacter = null, PersonaResultParams? customParams = null,
            uint? customSeed = null, bool? customGenderLess = null, bool miniViewCreate = true)
        {
            return Common.Unity.Dispatcher.Apply(() =>
            {
                if (customRace)
                {
                    race = customRace;
                }

                // Both the race and the character are replaced only when customRace is given; in
                // that case character takes customCharacter even if it is null.
                if (customRace)
                {
                    character = customCharacter;
                }

                if (customParams.HasValue)
                {
                    @params = customParams.Value;
                }

                // A zero customSeed counts as no seed, so the generator keeps its state; a
                // non-zero one goes through the Seed setter and restarts it.
                if (customSeed.HasValue && customSeed != 0u)
                {
                    Seed = customSeed.Value;
                }

                if (customGenderLess.HasValue)
                {
                    genderLess = customGenderLess.Value;
                }


                // The current genderLess is passed on explicitly because Randomize's own default
                // of false would otherwise reset it.
                if (randomize)
                {
                    Randomize(customGenderLess: genderLess);
                }

                _femaleScore = 0;
                _funnyScore = 0;
                _partCount = 0;

                // The root starts inactive, so parts built under it stay hidden until the result
                // is shown.
                GameObject gameObj = new GameObject($"[{race.name} Persona]");
                gameObj.SetActive(false);
                if (spawnPoint)
                {
                    // The root sits above the spawn point by params.height pixels, converted to
                    // world units by PixelToRelative.
                    gameObj.transform.position =
                        spawnPoint.position + new Vector3(0, @params.height).PixelToRelative();
                }

                // persona must be set before any part is created, because CreatePart parents to it
                // whenever no other parent is given.
                persona = gameObj.transform;
                Transform bodyTr = null;
                Transform headTr = null;
                Execution.LogTime("Create new persona - create items ...", () =>
                {
                    // The order matters. CreateHead sets headTransform, which eyes, ears, nose,
                    // mouth and facial hair parent to. CreateHairFacials reads the female tally
                    // built up by the earlier parts. The body transform is passed to ears and
                    // pieces. Nothing is built when the constructor has no Configuration.
                    if (race.Constructor?.Configuration != null)
                    {
                        bodyTr = CreateBody();
                        headTr = CreateHead();
                        CreateEyes();
                        CreateEars(bodyTr);
                        CreateNose();
                        CreateMouth();
                        CreateHairFacials();
                        CreatePieces(bodyTr, headTr);
                    }
                }, 3000);
                // The neck offset is applied after all head parts exist, so moving headTransform
                // lifts everything parented to it. For example, a neckHeight of 3 raises the head
                // by 3 pixels.
                if (@params.neckHeight > 0)
                {
                    headTransform.position += new Vector3(0, @params.neckHeight / (float)VectorExtension.PixelPerUnit);
                }

                // Both scores are averages over the number of scored parts. If no part was scored,
                // both divisions are 0/0 and give NaN.
                femaleScore = _femaleScore / _partCount;
                funnyScore = _funnyScore / _partCount;

                PersonaController personaController = persona.gameObject.AddComponent<PersonaController>();
                personaController.Head = headTr;
                personaController.Body = bodyTr;

                // Params is copied here after the build, so it includes changes made during the
                // build, such as hairFacial being set to 0 when facial hair is suppressed.
                var personaResult = new PersonaResult
                {
                    Seed = seed,
                    Female = femaleScore,
                    Funny = funnyScore,
                    Height = @params.height,
                    View = gameObj,
                    Race = race,
                    Character = character,
                    Params = @params,
                    Data = new Dictionary<string, PersonaDocumentValue>()
                };

                // The mini view is a separate inactive copy of the race's SpaceStationView prefab
                // that gets the constructor's mini body and head.
                if (miniViewCreate)
                {
                    var miniPersonaView = UnityEngine.Object.Instantiate(race.SpaceStationView);
                    miniPersonaView.SetName($"Raw Mini Persona ({race.Name}, seed={seed}) (Spawner)");
                    miniPersonaView.Body = race.Constructor.MiniBody;
                    miniPersonaView.Head = race.Constructor.MiniHead;
                    miniPersonaView.gameObject.SetActive(false);
                    personaResult.MiniView = miniPersonaView;
                }


                // MakePhoto is handed to LazyValue as a factory instead of being called here, and
                // it captures this personaResult.
                personaResult.SelfPhoto = new LazyValue<Sprite>(() => { return MakePhoto(personaResult); });

                // The outline object is a full copy of the persona root, made while the root is
                // still inactive, and it gets its own Outliner with the same colors and sorting
                // layers as the spawner's template.
                if (outliner && outliner.enabled)
                {
                    var otl = UnityEngine.Object.Instantiate(gameObj);
                    otl.name = "[" + race.name + " Persona Outline]";
                    var outline = otl.AddComponent<Outliner>();
                    outline.BaseColor = outliner.BaseColor;
                    outline.OtherColors = outliner.OtherColors;
                    outline.SortingBackLayerName = outliner.SortingBackLayerName;
                    outline.SortingFrontLayerName = outliner.SortingFrontLayerName;
                    personaController.Outliner = outline;
                }

                // Only renderers under the persona root get the mask interaction; the outline copy
                // made above is a separate root and is not touched.
                persona.GetComponentsInChildren<SpriteRenderer>().ForEach(spriteRenderer =>
                {
                    spriteRenderer.maskInteraction = spriteMaskInteraction;
                });
                
                personaController.PersonaResult = personaResult;
                return personaResult;
            });
        }


        /// <summary>
        /// Scales a pattern point by how much the chosen face sprite differs in size from the
        /// configuration's reference head sprite. Either axis can be replaced by a fixed factor
        /// from the part set. For example, a face of 40x48 px over a 32x48 reference gives scale
        /// (1.25, 1), so a point at (0.2, 0.3) becomes (0.25, 0.3) before pixel snapping.
        /// </summary>
        private Vector2 GetPointPosition(AlienRaceBodyParts specs, PersonaConstructorConfiguration.ConstructPatternPoint point)
        {
            var headSprite = race.Constructor.Conf.Head.GetComponent<SpriteRenderer>().sprite;
            var scale = faces.Variants[@params.head].Sprite.rect.size / headSprite.rect.size;
            if (specs.PositionFactorYEnabled)
            {
                scale.y = specs.PositionFactorScaleY;
            }

            if (specs.PositionFactorEnabled)
            {
                scale.x = specs.PositionFactorScale;
            }

            return (((Vector2)point.target.localPosition) * scale).SnapToPixel();
        }
        
        /// <summary>
        /// Pieces scale with the face size only when they are located on the head and the reference
        /// head sprite exists; otherwise they start from a scale of one. The two flags then replace
        /// single axes with fixed factors from the piece set.
        /// </summary>
        private Vector2 GetPointPosition(AlienRaceBodyPieces specs, PersonaConstructorConfiguration.ConstructPatternPoint point)
        {
            var scale = Vector2.one;
            
            if (specs.Location == AlienRaceBodyPieceLocation.HEAD)
            {
                var headSprite = race.Constructor.Conf.Head.GetComponent<SpriteRenderer>().sprite;
                if (headSprite != null)
                {
                    scale = faces.Variants[@params.head].Sprite.rect.size / headSprite.rect.size;
                }    
            }
         
            if (specs.YPositionFactor)
            {
                scale.y = specs.XPositionFactorScale;
            }

            if (specs.XPositionFactor)
            {
                scale.x = specs.YPositionFactorScale;
            }

            return (((Vector2)point.target.localPosition) * scale).SnapToPixel();
        }
        
        

        /// <summary>
        /// Each overload ignores null. Constructor specs add to both the female and funny tallies,
        /// while costumes and body parts add only Female, yet every overload raises the shared part
        /// count that divides both.
        /// </summary>
        private void AddScore(AlienRaceConstructor.Spec spec)
        {
            if (spec != null)
            {
                _femaleScore += spec.Female;
                _funnyScore += spec.Funny;
                _partCount++;
            }
        }
        private void AddScore(AlienRaceCostume spec)
        {
            if (spec != null)
            {
                _femaleScore += spec.Female;
                _partCount++;
            }
        }

        private void AddScore(AlienRaceBodyPart spec)
        {
            if (spec != null)
            {
                _femaleScore += spec.Female;
                _partCount++;
            }
        }
        
        /// <summary>
        /// Piece parts carry no score of their own, so each counts as a neutral 0.5 female value.
        /// </summary>
        private void AddScore(AlienRaceBodyPiecePart spec)
        {
            if (spec != null)
            {
                _femaleScore += 0.5f;
                _partCount++;
            }
        }

        /// <summary>
        /// Places the part at the given transform's local position, not its world position.
        /// </summary>
        private Transform CreatePart(string uid, Transform position, Action<SpriteRenderer> onCreate = null)
        {
            return CreatePart(uid, position.localPosition, onCreate);
        }
        


        /// <summary>
        /// Queues the skin color swap for the skin index in params. Nothing is queued when the
        /// index is past the last skin.
        /// </summary>
        private void ApplySkin(SpriteRenderer spriteRenderer)
        {
            var inColors = body.SkinColorIn;
            if (@params.skin <= body.Skins.Count - 1)
            {
                var outColors = body.Skins[@params.skin];
                ApplyRecolor(spriteRenderer, inColors, outColors);
            }
        }

        /// <summary>
        /// Builds the same skin in/out mapping as a ColorSchema for animated piece frames, and
        /// returns null when the skin index is past the end.
        /// </summary>
        private ColorSchema FetchSkinSchema()
        {
            var inColors = body.SkinColorIn;
            if (@params.skin <= body.Skins.Count - 1)
            {
                var outColors = body.Skins[@params.skin].Out;
                return new ColorSchema(inColors, new ColorSchemaVariant(outColors));
            }

            return null;
        }


        /// <summary>
        /// Skips when the race has no eye data or no source colors to replace; otherwise uses
        /// params.eyeColor to choose the target colors.
        /// </summary>
        private void ApplyEyeColor(SpriteRenderer spriteRenderer)
        {
            if (race.Constructor.Eyes != null && race.Constructor.Eyes.ColorIn.Count > 0)
            {
                var outColors = race.Constructor.Eyes.Colors[@params.eyeColor];
                ApplyRecolor(spriteRenderer, race.Constructor.Eyes.ColorIn, outColors);
            }
        }

        private void ApplyHairColor(SpriteRenderer spriteRenderer)
        {
            if (body != null && body.HairColors.Count > 0)
            {
                var outColors = body.HairColors[@params.hairColor];
                ApplyRecolor(spriteRenderer, body.HairColorIn, outColors);
            }
        }

        /// <summary>
        /// costumeSkin 0 means the costume's own colors, and n above 0 picks ColorVariants[n - 1].
        /// This matches Randomize, which draws from Count + 1 values; with 3 variants the draw is 0
        /// to 3.
        /// </summary>
        private void ApplyCostumeSkin(SpriteRenderer spriteRenderer)
        {
            if (@params.costumeSkin > 0)
            {
                var outColors = body.Costumes[@params.costume].ColorVariants[@params.costumeSkin - 1];
                ApplyRecolor(spriteRenderer, body.Costumes[@params.costume].ColorIn, outColors);
            }
        }

        /// <summary>
        /// Adds in/out pairs to whatever the renderer's SpriteRecolor already holds, so skin, hair
        /// and other swaps build up on one component. Pairs stop at the shorter list: 3 source
        /// colors and 2 targets give 2 pairs.
        /// </summary>
        private void ApplyRecolor(SpriteRenderer spriteRenderer, List<Color> inColors, AlienRace.SkinSpec outColors)
        {
            var faceRecolor = spriteRenderer.gameObject.GetComponentOrCreate<SpriteRecolor>();
            faceRecolor.Cached = true;
            var recolorInOutList = new List<SpriteRecolorInOut>(faceRecolor.Colors);
            for (var i = 0; i < inColors.Count; i++)
            {
                if (i <= outColors.Out.Count - 1)
                {
                    recolorInOutList.Add(new SpriteRecolorInOut
                    {
                        In = inColors[i],
                        Out = outColors.Out[i]
                    });
                }
            }
            faceRecolor.Colors = recolorInOutList;
        }

        /// <summary>
        /// Must follow all Apply* calls for a renderer, because it renders the collected pairs
        /// once; without a SpriteRecolor it does nothing.
        /// </summary>
        private void ApplyRecolorRender(SpriteRenderer spriteRenderer)
        {
            if (spriteRenderer.TryGetComponent(out SpriteRecolor recolor))
            {
                recolor.Render();
            }
        }

        /// <summary>
        /// With no prefab, creates an object with a new SpriteRenderer under parent, or under
        /// persona when parent is null. With a prefab, instantiates it and uses the first
        /// SpriteRenderer found in its children, which may be null and is passed to onCreate as
        /// such.
        /// </summary>
        private Transform CreatePart(string uid, Vector2 position, Action<SpriteRenderer> onCreate = null, Transform parent = null, GameObject prefab = null)
        {
            GameObject gameObj;
            SpriteRenderer spriteRenderer;
            if (prefab == null)
            {
                gameObj = new GameObject($"[{uid}]")
                {
                    transform =
                    {
                        parent = parent == null ? persona : parent
                    }
                };
                gameObj.transform.localPosition = position;

                spriteRenderer = gameObj.AddComponent<SpriteRenderer>();
            }
            else
            {
                gameObj = UnityEngine.Object.Instantiate(prefab, parent == null ? persona : parent);
                gameObj.name = $"[{uid}]";
                gameObj.transform.localPosition = position;
                spriteRenderer = gameObj.GetComponentInChildren<SpriteRenderer>();
            }
            
            // The world position is snapped after parenting and local placement, so the parent's
            // offset is included in the pixel alignment.
            gameObj.transform.position = gameObj.transform.position.SnapToPixel();

            if (spriteRenderer != null)
            {
                spriteRenderer.sharedMaterial = Deps.ViewConfiguration.Get.DefaultSpriteMaterial;
                spriteRenderer.sortingLayerName = "Face";
            }

            // onCreate runs last, so its sorting order and material changes override the defaults
            // set above.
            onCreate?.Invoke(spriteRenderer);

            return gameObj.transform;
        }

        /// <summary>
        /// Adds an extra sprite layer as a child at the base renderer's world position, on the same
        /// sorting layer with its own order, for costume front, neck and arm overlays.
        /// </summary>
        private SpriteRenderer CreateSprite(SpriteRenderer baseSpriteRender, Sprite sprite, int order)
        {
            var spriteRenderer = new GameObject("[Part]")
            {
                transform =
                {
                    parent = baseSpriteRender.transform,
                    position = baseSpriteRender.transform.position,
                }
            }.AddComponent<SpriteRenderer>();
            spriteRenderer.sortingLayerID = baseSpriteRender.sortingLayerID;
            spriteRenderer.sortingOrder = order;
            spriteRenderer.sprite = sprite;
            spriteRenderer.sharedMaterial = Deps.ViewConfiguration.Get.DefaultSpriteMaterial;
            return spriteRenderer;
        }


        /// <summary>
        /// Creates the head from the chosen face, or a head style variant of it, then puts hair on
        /// top. Its transform is stored in headTransform for every later head part.
        /// </summary>
        private Transform CreateHead()
        {
            var pos = (Vector2)race.Constructor.Conf.Head.localPosition;
            // This fallback is replaced inside the callback, which runs before CreatePart returns,
            // so the hair below uses the real head sprite height.
            float height = 48;

            var face = @params.head >= faces.Count ? faces.Variants[0] : faces.Variants[@params.head];
            var headSprite = face.Sprite;
            // headStyle 0 keeps the base face sprite, and n picks Variants[n - 1], falling back to
            // the first variant when n is past the end.
            if (@params.headStyle > 0 && face.Variants.Count > 0)
            {
                var i = @params.headStyle - 1;
                var headVar = i >= face.Variants.Count? face.Variants[0] : face.Variants[i];
                headSprite = headVar.Sprite;
            }

            headTransform = CreatePart("Head", pos, spriteRenderer =>
            {
                spriteRenderer.sprite = headSprite;
                height = headSprite.rect.height;
                spriteRenderer.sortingOrder = 0;
                if (faces.CustomSortingOrderEnabled)
                {
                    spriteRenderer.sortingOrder = faces.CustomSortingOrder;
                }
                ApplySkin(spriteRenderer);
                ApplyHairColor(spriteRenderer);
                ApplyRecolorRender(spriteRenderer);
            });
            var hairSpecs = race.Constructor.Hairs;
            if (character && character.Race == race && character.RaceCustomHairs)
            {
                hairSpecs = character.RaceCustomHairs;
            }
            // A negative hair index means no hair. An index past the end falls back to variant 0.
            // Hair sorts at -2000, behind the head at 0, unless the set gives its own order.
            if (@params.hair >= 0 && hairSpecs && hairSpecs.Count > 0)
            {
                var sorting = -2000;
                if (hairSpecs.CustomSortingOrderEnabled)
                {
                    sorting = hairSpecs.CustomSortingOrder;
                }
                var index = @params.hair >= hairSpecs.Count ? 0 : @params.hair;
                var spec = hairSpecs.Variants[index];
                // Hair is anchored at the top edge of the head, one head height in pixels
                // converted to world units above the head origin.
                var hairPosition = new Vector2(0, (height / VectorExtension.PixelPerUnit));
                CreatePart("Hair", hairPosition, spriteRenderer =>
                {
                    spriteRenderer.sprite = spec.Sprite;
                    AddScore(spec);
                    // Only sprites tagged "asym" are mirrored, and only when params asks for it.
                    // hairBaseOffset then lifts the hair by 0 to 4 pixels, as drawn in Randomize.
                    spriteRenderer.flipX = @params.hairBaseFlipped && spec.HasArg("asym");
                    spriteRenderer.transform.position +=  Vector3.up * @params.hairBaseOffset / VectorExtension.PixelPerUnit;
                    if (spec.Sprite != null)
                    {
                        ApplyHairColor(spriteRenderer);
                        ApplyRecolorRender(spriteRenderer);
                        // Sprites tagged "front" move to -100, still behind the head but in front
                        // of the usual hair layer.
                        spriteRenderer.sortingOrder = spec.HasArg("front") ? -100 : sorting;
                    }
                    
                    if (spec.FrontSprite != null)
                    {
                        // The front hair layer copies the base hair's flip and sorts at 1300,
                        // above most face parts but below the nose at 1400.
                        CreatePart("HairFront", hairPosition, hairFrontRenderer =>
                        {
                            hairFrontRenderer.sprite = spec.FrontSprite;
                            hairFrontRenderer.flipX = spriteRenderer.flipX;
                            hairFrontRenderer.sortingOrder = 1300;
                            hairFrontRenderer.transform.position +=  Vector3.up * @params.hairBaseOffset / VectorExtension.PixelPerUnit;
                            ApplyHairColor(hairFrontRenderer);
                            ApplyRecolorRender(hairFrontRenderer);
                        }, headTransform);
                    }
                }, headTransform);
            }

            return headTransform;
        }


        /// <summary>
        /// Places one eye per point of the chosen eye pattern, with eyes drawn from the main set or
        /// from an extra set by the point's Extra index. Each eye is mirrored by side and gets a
        /// brow above it, unless the brow is a single "mono" brow built from its own points.
        /// </summary>
        private void CreateEyes()
        {
            PersonaConstructorConfiguration.EyePattern patternSpecs = race.Constructor.Conf.EyePatterns[@params.eyePattern];
            AlienRaceBodyPart browSpec = null;
            var brows = race.Constructor.Brows;
            
            // A brow index of -1 means no brows; the character override is applied only after that
            // check passes.
            if (@params.brow > -1 && brows)
            {
                if (character && character.Race == race && character.RaceCustomBrows)
                {
                    brows = character.RaceCustomBrows;
                }
                browSpec = brows.Variants[@params.brow];
                AddScore(browSpec);
            }

            var headSprite = race.Constructor.Conf.Head.GetComponent<SpriteRenderer>().sprite;
            var scale = faces.Variants[@params.head].Sprite.rect.size / headSprite.rect.size;
            // Extra horizontal spacing between the eyes, converted from pixels to world units.
            var distance = @params.eyeDistance * 1.0f / VectorExtension.PixelPerUnit;
            
            var mainPatterns = patternSpecs.AllEyes;
            var eyeSpecs = race.Constructor.Eyes;
            if (character && character.Race == race && character.RaceCustomEyes)
            {
                eyeSpecs = character.RaceCustomEyes;
            }
            // Seeds are drawn in a fixed order: first the main eye seed, then one per extra eye
            // set, and then any RANDOM seeds inside the loop. Reordering these draws changes every
            // later draw for the same persona seed.
            uint mainEyeSeed = (uint)random.NextUInt(uint.MaxValue);
            
            List<AlienRaceEyes>  eyesExtra = race.Constructor.EyesExtra;
            if (character && character.Race == race && character.RaceCustomEyesExtra.Count > 0)
            {
                eyesExtra = character.RaceCustomEyesExtra;
            }

            var extraEyeSeeds = new uint[eyesExtra.Count];
            for (int i = 0; i < extraEyeSeeds.Length; i++)
            {
                extraEyeSeeds[i] = (uint)random.NextUInt(uint.MaxValue);
            }

            for (int i = 0; i < mainPatterns.Count; i++)
            {
                var pattern = mainPatterns[i];
                var eyeSpec = eyeSpecs;
                var seed = mainEyeSeed;
                if (pattern.Extra > -1)
                {
                    eyeSpec = eyesExtra[pattern.Extra];
                    // The extra set's Seed mode decides whether the eye shares the main seed, uses
                    // its own seed drawn earlier, or draws a new one now.
                    switch (eyeSpec.Seed)
                    {
                        case AlienRaceEyeSeed.OWN:
                            seed = extraEyeSeeds[pattern.Extra];
                            break;
                        case AlienRaceEyeSeed.MAIN:
                            seed = mainEyeSeed;
                            break;
                        case AlienRaceEyeSeed.RANDOM:
                            seed = (uint)random.NextUInt(uint.MaxValue);
                            break;
                        default:
                            break;
                    }
                }

                var position = pattern.Point.localPosition;

                if (eyeSpec.PositionFactorEnabled)
                {
                    position = (Vector2)position * scale;
                }

                // Only eyes off the centre line move, and they move outward by the distance. For
                // example, with eyeDistance 2 and a pixel-per-unit of 32, an eye at x 0.25 moves
                // to 0.3125 and one at -0.25 to -0.3125.
                if (Math.Abs(position.x) > 0.01f)
                {
                    // If not centered.
                    position.x += distance * (position.x > 0.01f ? +1 : -1);
                }

                var faceEye = UnityEngine.Object.Instantiate(race.Constructor.Eyes.View);
                faceEye.Eyes = eyeSpec;
                faceEye.EyeVariant = pattern.Extra > -1 ? @params.eyeExtra[pattern.Extra] : @params.eye;
                // Each eye gets three sorting slots starting at 200, so the first eye uses about
                // 200 to 202 and its brow at 205 sits above it.
                faceEye.SortingOrder = 200 + (i * 3);
                faceEye.Seed = seed;

                var spec = eyeSpec.Variants[faceEye.EyeVariant];

                faceEye.transform.parent = headTransform;
                faceEye.transform.localPosition = faceEye.transform.localPosition.WithXY(((Vector2)position.SnapToPixel()));

                // Sprites drawn already mirrored flip the side sign, so the scale mirroring below
                // faces the right way.
                var flippeds = spec.GfxFlipped;
                var flippedsY = spec.GfxFlippedY;
                
                if (flippeds)
                {
                    position.x *= -1;
                }
                
                if (eyeSpec.Flippable)
                {
                    // Mirrors eyes on the left side through a negative x scale. Reverted swaps the
                    // sides, and GfxFlippedY flips the eye vertically.
                    faceEye.transform.localScale = new Vector3((position.x >= 0 ? 1 : -1) * (eyeSpec.Reverted ? -1 : 1), flippedsY ? -1 : 1);   
                }
                
                if (position.x < 0)
                {
                    // If left side
                    if ((int)spec.Sprite.rect.width % 2 != 0)
                    {
                        // If odd padding not matched left-center vs right-center then apply half pixel to left
                        faceEye.transform.localPosition -= new Vector3(1.0f / VectorExtension.PixelPerUnit, 0, 0);
                    }
                }

                // The eye view renders before its SkinRenderers are tinted, and each renderer
                // collects skin, eye and hair swaps before one recolor render.
                faceEye.Render();
                faceEye.SkinRenderers.ForEach(spriteRenderer =>
                {
                    ApplySkin(spriteRenderer);
                    ApplyEyeColor(spriteRenderer);
                    ApplyHairColor(spriteRenderer);
                    ApplyRecolorRender(spriteRenderer);
                });
                
                // The brow offset uses the height of the race's main eye variant in world units:
                // three quarters of it by default, or the brow set's Y factor when that is
                // enabled.
                var height = race.Constructor.Eyes.Variants[@params.eye].Sprite.bounds.size.y;
                if (browSpec != null && !browSpec.HasArg("mono") && patternSpecs.Brows[i] != null)
                {
                    var browPosition = position;
                    if (!brows.PositionFactorYEnabled)
                    {
                        browPosition.y += height * .75f;
                    }
                    else
                    {
                        browPosition.y += height * brows.PositionFactorScaleY;
                    }

                    CreatePart("Brow", browPosition.SnapToPixel(), spriteRenderer =>
                    {
                        spriteRenderer.sprite = browSpec.Sprite;
                        spriteRenderer.sortingOrder = 205;
                        ApplySkin(spriteRenderer);
                        ApplyHairColor(spriteRenderer);
                        ApplyRecolorRender(spriteRenderer);
                        // Brows on the right of centre are mirrored, and the eye set's Reverted
                        // flag swaps that.
                        spriteRenderer.flipX = (browPosition.x > .01f);
                        if (eyeSpecs.Reverted) spriteRenderer.flipX = !spriteRenderer.flipX;

                    }, headTransform);
                }
            }
            
            // A "mono" brow ignores the per-eye slots and is placed at each MonoBrows point,
            // always scaled by face size and spread by the eye distance.
            if (browSpec != null && browSpec.HasArg("mono"))
            {
                foreach (var pattern in patternSpecs.MonoBrows)
                {
                    Vector3 position = pattern.localPosition;
                    position = (Vector2)position * scale;

                    if (Math.Abs(position.x) > 0.01f)
                    {
                        // If not centered.
                        position.x += distance * (position.x > 0.01f ? +1 : -1);
                    }

                    CreatePart("Brow", position.SnapTo(VectorExtension.PixelPerUnit), spriteRenderer =>
                    {
                        spriteRenderer.sprite = browSpec.Sprite;
                        spriteRenderer.sortingOrder = 205;
                        ApplySkin(spriteRenderer);
                        ApplyHairColor(spriteRenderer);
                        ApplyRecolorRender(spriteRenderer);
                        spriteRenderer.flipX = (position.x > .01f);

                    }, headTransform);
                }
            }
        }

        /// <summary>
        /// Builds every piece slot the constructor defines, in index order. Each slot reads its own
        /// entries in params.pieces and params.piecePatterns.
        /// </summary>
        private void CreatePieces(Transform bodyTr, Transform headTr)
        {
            var pieces = race.Constructor.Pieces; 
            if (pieces != null)
            {
                for (var i = 0; i < pieces.Length; i++)
                {
                    CreatePieces(i,  bodyTr, headTr);
                }
            }
        }
        /// <summary>
        /// The pattern comes from the configuration's list for this slot, indexed by the chosen
        /// pattern, and the variant from the piece set. The part is parented to the body or head
        /// transform by Location, or to the persona root for any other location.
        /// </summary>
        private void CreatePieces(int index, Transform bodyTr, Transform headTr)
        {
            var spec = race.Constructor.Pieces[index];
            var pattern = race.Constructor.Conf.Pieces[index][@params.piecePatterns[index]];
            var piecePart = spec.Variants[@params.pieces[index]];
            AddScore(piecePart);
            var parentTransform = spec.Location switch
            {
                AlienRaceBodyPieceLocation.BODY => bodyTr,
                AlienRaceBodyPieceLocation.HEAD => headTr,
                _ => null,
            };
            var name = spec.name;
            
            
            
            foreach (var point in pattern.Points)
            {
                var position = GetPointPosition(spec, point);
                CreatePart($"Piece-{name}-{index}", position, spriteRenderer =>
                {
                    // The piece set's Layer value is used directly as the sorting order, one step
                    // higher when LayerAbove is set.
                    spriteRenderer.sortingOrder = (int) spec.Layer + (spec.LayerAbove? 1 : 0);
                    if (piecePart.Sprite != null)
                    {
                        spriteRenderer.sprite = piecePart.Sprite;
                        ApplySkin(spriteRenderer);
                        ApplyHairColor(spriteRenderer);
                        ApplyRecolorRender(spriteRenderer);
                    }
                    else if (piecePart.Sprites != null && piecePart.Sprites.Length > 0)
                    {
                        spriteRenderer.sprite = piecePart.Sprites[0];
                        ApplySkin(spriteRenderer);
                        ApplyHairColor(spriteRenderer);
                        ApplyRecolorRender(spriteRenderer);
                        var sa = spriteRenderer.gameObject.GetComponentOrCreate<ProcedureSpriteAnimator>();
                        var schema = FetchSkinSchema();
                        sa.Frames = ColorSchemaSpriteDatastore.FetchSprites(piecePart.Sprites, schema);
                        sa.RandomizeFrameRate = piecePart.RandomizeFrameRate;
                        sa.RandomizeStart = piecePart.RandomizeStart;
                        sa.FrameTime = piecePart.FrameTime;
                        
                    }

                    // Mirroring follows the world x of the pattern point's transform. Prefab
                    // pieces flip through a negative x scale, since a prefab may hold nested
                    // renderers, and plain sprites through flipX. FlippableInverted mirrors the
                    // left side instead of the right.
                    if (spec.Flippable)
                    {
                        if (spec.Prefab != null)
                        {
                            if (point.target.position.x > 0f && !spec.FlippableInverted)
                            {
                                var t = spriteRenderer.transform;
                                t.localScale = (Vector2)t.localScale * new Vector2(-1, 1);
                            } else if (point.target.position.x < 0f && spec.FlippableInverted)
                            {
                                var t = spriteRenderer.transform;
                                t.localScale = (Vector2)t.localScale * new Vector2(-1, 1);
                            }
                        }
                        else
                        {
                            if (spec.FlippableInverted)
                            {
                                spriteRenderer.flipX = point.target.position.x < 0f;
                            }
                            else
                            {
                                spriteRenderer.flipX = point.target.position.x > 0f;
                            }
                        }
                        
                    }
                }, parentTransform, spec.Prefab);
            }
        }


        /// <summary>
        /// Places the chosen mouth at each point of the chosen mouth pattern and can attach talking
        /// animation data. The mouth scores once, however many points it has.
        /// </summary>
        private void CreateMouth()
        {
            var pattern = race.Constructor.Conf.Mouth[@params.mouthPattern];
            var mouths = race.Constructor.Mouths;
            if (character && character.Race == race && character.RaceCustomMouths)
            {
                mouths = character.RaceCustomMouths;
            }
            var spec = mouths.Variants[@params.mouth];
            AddScore(spec);
            foreach (var point in pattern.Points)
            {
                var position = GetPointPosition(mouths, point);
                CreatePart("Mouth", position, spriteRenderer =>
                {
                    spriteRenderer.sprite = spec.Sprite;
                    spriteRenderer.sortingOrder = 200;
                    if (mouths.CustomSortingOrderEnabled)
                    {
                        spriteRenderer.sortingOrder = mouths.CustomSortingOrder;
                    }
                    ApplySkin(spriteRenderer);
                    ApplyHairColor(spriteRenderer);
                    ApplyRecolorRender(spriteRenderer);
                    // The animation spec comes from params.mouthAnim. ANIMATION types supply talk
                    // frames, SHIFT types supply a movement offset converted to world units and a
                    // duration, and other types get an empty frame list.
                    var animSpecs =
                        race.Constructor.GetSpec<AlienRaceConstructor.MouthAnimationSpec>(race.Constructor.MouthAnimations,
                            @params.mouthAnim);
                    if (animSpecs != null)
                    {
                        var anim = spriteRenderer.gameObject.AddComponent<MouthAnimation>();
                        anim.NoneSprite = spec.Sprite;
                        anim.TalkSprites = animSpecs.Type == AlienRaceConstructor.MouthAnimationTypeSpec.ANIMATION
                            ? animSpecs.Sprites
                            : Array.Empty<Sprite>();
                        if (animSpecs.Type == AlienRaceConstructor.MouthAnimationTypeSpec.SHIFT)
                        {
                            anim.ShiftOffsetMax = animSpecs.ShiftOffsetMax.ToRelative();
                            anim.ShiftDuration = animSpecs.ShiftDuration;
                        }
                    };
                }, headTransform);
            }
        }

        /// <summary>
        /// Noses are skipped when the race or character has none. They scale with face size only
        /// when the set enables it, and sort at 1400, above every other face layer set here.
        /// </summary>
        private void CreateNose()
        {
            var noses = race.Constructor.Noses;
            if (character && character.Race == race && character.RaceCustomNoses)
            {
                noses = character.RaceCustomNoses;
            }
            
            if (noses != null && noses.Count > 0)
            {
                var pattern = race.Constructor.Conf.Nose[@params.nosePattern];
                var spec = noses.Variants[@params.nose];
                var headSprite = race.Constructor.Conf.Head.GetComponent<SpriteRenderer>().sprite;
                var scale = faces.Variants[@params.head].Sprite.rect.size / headSprite.rect.size;
                if (!noses.PositionFactorEnabled)
                {
                    scale = Vector2.one;
                }
                AddScore(spec);
                foreach (var point in pattern.Points)
                {
                    var position = (Vector2)point.target.localPosition * scale;
                    CreatePart("Nose", position.SnapToPixel(), spriteRenderer =>
                    {
                        spriteRenderer.sprite = spec.Sprite;
                        spriteRenderer.sortingOrder = 1400;
                        ApplySkin(spriteRenderer);
                        ApplyHairColor(spriteRenderer);
                        ApplyRecolorRender(spriteRenderer);
                    }, headTransform);
                }
            }
        }


        /// <summary>
        /// Called from CreateBody with the body renderer's transform, so limbs sit on the body. It
        /// returns early when no limb is chosen, when there is no limb data, or when the limb
        /// pattern index is past the configured patterns.
        /// </summary>
        private void CreateLimbs(Transform bodyTr)
        {
            int sortingOrder;
            if (@params.limb > -1 && body.Limbs != null && body.Limbs.Count > 0 && race.Constructor.Conf.Limbs != null)
            {
                sortingOrder = 290;
                if (@params.limbPattern >= race.Constructor.Conf.Limbs.Length)
                {
                    return;
                }

                var pattern = race.Constructor.Conf.Limbs[@params.limbPattern];

                var mainLimb = body.Limbs;
                var mainSpec = mainLimb.Variants[@params.limb];
                var headSprite = race.Constructor.Conf.Head.GetComponent<SpriteRenderer>().sprite;
                var scale = faces.Variants[@params.head].Sprite.rect.size / headSprite.rect.size;

                AddScore(mainSpec);
                foreach (var point in pattern.Points)
                {
                    var spec = mainSpec;
                    var limb = mainLimb;
                    var extraName = "";
                    // A point with an extra index uses that extra limb set and its own variant
                    // only if the set exists; otherwise it falls back to the main limb.
                    if (point.extra >= 0)
                    {
                        if (body.LimbsExtra.Count >= point.extra + 1)
                        {
                            limb = body.LimbsExtra[point.extra];
                            spec = limb.Variants[@params.limbExtra[point.extra]];
                            extraName = $"-Extra-{point.extra}";
                        }
                    }

                    sortingOrder = 290;
                    if (limb.CustomSortingOrderEnabled)
                    {
                        sortingOrder = limb.CustomSortingOrder;
                    }

                    // Scales x by face width times the limb's own factor and y by face height. For
                    // example, with face scale (1.25, 1) and factor 0.8, a point at (0.5, -0.2)
                    // becomes (0.5, -0.2) before snapping.
                    var position = point.target.localPosition;
                    if (limb.PositionFactorEnabled)
                    {
                        position = (Vector2)position * new Vector2(scale.x * limb.PositionFactorScale,  scale.y);
                    }
                    CreatePart($"Limb{extraName}", position.SnapToPixel(), spriteRenderer =>
                    {
                        spriteRenderer.sprite = spec.Sprite;
                        spriteRenderer.sortingOrder = sortingOrder;
                        // Limbs to the right of the body's centre are mirrored, and costume colors
                        // are added to skin and hair.
                        spriteRenderer.flipX = point.target.position.x > 0f;
                        ApplySkin(spriteRenderer);
                        ApplyCostumeSkin(spriteRenderer);
                        ApplyHairColor(spriteRenderer);
                        ApplyRecolorRender(spriteRenderer);
                    }, bodyTr);
                }
            }
        }


        /// <summary>
        /// Ears are optional. The bodyTr argument is not used for parenting: ears go under
        /// headTransform and follow the neck offset.
        /// </summary>
        private void CreateEars(Transform bodyTr)
        {
            if (race.Constructor.Ears == null || race.Constructor.Ears.Count <= 0)
            {
                return;
            }
            var sortingOrder = 210;
            if (race.Constructor.Ears.CustomSortingOrderEnabled)
            {
                sortingOrder = race.Constructor.Ears.CustomSortingOrder;
            }

            var pattern = race.Constructor.Conf.Ears[@params.earPattern];
            var mainEar = race.Constructor.Ears;
            var mainSpec = mainEar.Variants[@params.ear];
            var headSprite = race.Constructor.Conf.Head.GetComponent<SpriteRenderer>().sprite;
            var scale = faces.Variants[@params.head].Sprite.rect.size / headSprite.rect.size;

            AddScore(mainSpec);
            
            var distance = @params.earDistance * 1.0f / VectorExtension.PixelPerUnit;
            foreach (var point in pattern.Points)
            {
                var earSpec = mainSpec;
                var ears = mainEar;
                var extraName = "";
                // Unlike limbs, extra ears index EarsExtra and params.earExtra directly with the
                // point's extra value, without a fallback.
                if (point.extra >= 0)
                {
                    ears = race.Constructor.EarsExtra[point.extra];
                    earSpec = ears.Variants[@params.earExtra[point.extra]];
                    extraName = $"-Extra-{point.extra}";
                }

                var position = point.target.localPosition;
                if (ears.PositionFactorEnabled)
                {
                    position = (Vector2)position * new Vector2(scale.x * ears.PositionFactorScale,  scale.y);
                }
                // earDistance moves every ear up by that many pixels rather than outward.
                position.y += distance;
                CreatePart($"Ear{extraName}", position.SnapToPixel(), spriteRenderer =>
                {
                    spriteRenderer.sprite = earSpec.Sprite;
                    spriteRenderer.sortingOrder = sortingOrder;
                    spriteRenderer.flipX = point.target.position.x > 0f;
                    ApplySkin(spriteRenderer);
                    ApplyRecolorRender(spriteRenderer);
                }, headTransform);
            }
        }


        /// <summary>
        /// Adds facial hair only when the set allows it. Gender-dependent sets need a male reading
        /// from the tally so far, or genderLess. Otherwise the choice is cleared in params.
        /// </summary>
        private void CreateHairFacials()
        {
            var hairFacialsDS = race.Constructor.HairFacials;
            if (character && character.Race == race && character.RaceCustomHairFacials)
            {
                hairFacialsDS = character.RaceCustomHairFacials;
            }
            if (hairFacialsDS != null && hairFacialsDS.Count > 0)
            {
                // Reads the tally built by body, head, eyes, ears, nose and mouth; pieces come
                // later and do not count. For example, 1.2 over 3 parts is 0.4, below 0.43, so the
                // persona counts as male.
                var isMale = (_femaleScore / _partCount) < .43f;
                var hairFacialsEnabled = hairFacialsDS.GenderDependent;
                if (((isMale || genderLess) && hairFacialsEnabled) || !hairFacialsEnabled)
                {
                    var spec = hairFacialsDS.Variants[@params.hairFacial];
                    var headSprite = race.Constructor.Conf.Head.GetComponent<SpriteRenderer>().sprite;
                    var scale = faces.Variants[@params.head].Sprite.rect.size / headSprite.rect.size;
                    AddScore(spec);
                    foreach (var point in race.Constructor.Conf.HairFacials[@params.hairFacialPattern].Points)
                    {
                        // Points with an empty uid always get the sprite, and named points only
                        // when the variant carries a matching argument.
                        if (spec.HasArg(point.uid) || point.uid == string.Empty)
                        {
                            CreatePart("HairFacial", ((Vector2) point.target.localPosition * scale).SnapToPixel(), spriteRenderer =>
                            {
                                spriteRenderer.sprite = spec.Sprite;
                                spriteRenderer.sortingOrder = 1300;
                                ApplyHairColor(spriteRenderer);
                                ApplySkin(spriteRenderer);
                                ApplyRecolorRender(spriteRenderer);
                            }, headTransform);
                        }
                    }
                }
                else
                {
                    // Sets params.hairFacial to 0 in place, so the stored result params no longer
                    // hold the suppressed index.
                    @params.hairFacial = 0;
                }
            }
        }

        /// <summary>
        /// The body callback builds limbs first, then costume layers. Base sorts at -200, front
        /// overlay at 2000, costume neck at -1000, arms at 1100. Without a costume neck the base
        /// drops to -750 so the separate neck part can cover it.
        /// </summary>
        private Transform CreateBody()
        {
            return CreatePart("Body", race.Constructor.Conf.Body, spriteRenderer =>
            {
                CreateLimbs(spriteRenderer.transform);
                if (body.Costumes.Count > 0)
                {
                    var spec = body.Costumes[@params.costume];
                    spriteRenderer.sprite = spec.Base;
                    spriteRenderer.sortingOrder = -200;
                    ApplySkin(spriteRenderer);
                    ApplyHairColor(spriteRenderer);
                    ApplyCostumeSkin(spriteRenderer);
                    ApplyRecolorRender(spriteRenderer);

                    AddScore(spec);
                    if (spec.BaseFrontend != null)
                    {
                        var front = CreateSprite(spriteRenderer, spec.BaseFrontend, 2000);
                        ApplySkin(front);
                        ApplyHairColor(front);
                        ApplyCostumeSkin(front);
                        ApplyRecolorRender(front);
                    }

                    if (spec.Neck != null)
                    {
                        var neck = CreateSprite(spriteRenderer, spec.Neck, -1000);
                        ApplySkin(neck);
                        ApplyHairColor(neck);
                        ApplyCostumeSkin(neck);
                        ApplyRecolorRender(neck);
                    }
                    else
                    {
                        spriteRenderer.sortingOrder = -750;
                    }

                    if (spec.Arms)
                    {
                        var arm = CreateSprite(spriteRenderer, spec.Arms, 1100);
                        ApplySkin(arm);
                        ApplyHairColor(arm);
                        ApplyCostumeSkin(arm);
                        ApplyRecolorRender(arm);
                    }

                    if (race.Constructor.Conf.Neck)
                    {
                        CreatePart("Neck", (Vector2)race.Constructor.Conf.Neck.localPosition, neckSpriteRenderer =>
                        {
                            var neckSprite = body.Necks[@params.neck];
                            // Costumes with an opened neck take the seamless neck sprite. The neck
                            // sorts at -500 behind a costume neck layer, and at -190 just in front
                            // of the costume base otherwise.
                            neckSpriteRenderer.sprite = spec.OpenedNeck ? neckSprite.SpriteSeamLess : neckSprite.Sprite;
                            neckSpriteRenderer.sortingOrder = spec.Neck ? -500 : -190;
                            ApplySkin(neckSpriteRenderer);
                            ApplyHairColor(neckSpriteRenderer);
                            ApplyCostumeSkin(neckSpriteRenderer);
                            ApplyRecolorRender(neckSpriteRenderer);
                        }, spriteRenderer.transform);
                    }
                }
                else
                {
                    // Without costumes only the SpriteRenderer component is destroyed; the "Body"
                    // transform and the limbs under it remain and are returned.
                    DestroyImmediate(spriteRenderer);
                }
            });
        }


        /// <summary>
        /// Rerolls only the attributes enabled in the species' variability flags, inverted when
        /// inverse is set. It checks them in a fixed order and counts only rerolls that actually
        /// changed a value. Once that count reaches maxVariant, later attributes are left alone.
        /// For example, with maxVariant 1 a changed skin stops everything after it, while a skin
        /// redrawn to the same value lets the costume try next.
        /// </summary>
        public PersonaResultParams RandomizeVariant(bool inverse = false, int maxVariant = Int32.MaxValue, AlienRace customRace = null, StoryCharacter customCharacter = null, PersonaResultParams? customParams = null, uint? customSeed = null)
        {
            if (customRace)
            {
                race = customRace;
            }

            if (customRace)
            {
                character = customCharacter;
            }

            if (customParams.HasValue)
            {
                this.@params = customParams.Value;
            }

            if (customSeed.HasValue && customSeed != 0u)
            {
                Seed = customSeed.Value;
            }

            // Works on a local copy of the params struct plus body and faces read once, and writes
            // the copy back at the end.
            var @params = this.@params;
            var body = this.body;
            var faces = this.faces;
            var constructor = race.Constructor;
            var variability = race.Species.Appearance.Variability;
            var pending = 0;

            if (inverse)
            {
                variability = variability.GetInversion();
            }
            
            // Skin is checked before the budget test, so it can change even when maxVariant is 0.
            if (variability.Skin && constructor.Body != null)
            {
                var prev = @params.skin;
                @params.skin = RandomElement(body.Skins.Count);
                if (prev != @params.skin) pending++;
            } 
            
            if (variability.Costume && pending < maxVariant && body != null)
            {
                var prev = @params.costume;
                @params.costume = RandomElement(body.Costumes);
                if (prev != @params.costume) pending++;
            }

            if (variability.CostumeSkin && pending < maxVariant && body != null && body.Costumes.Count > 0)
            {
                var prev = @params.costumeSkin;
                @params.costumeSkin = RandomElement(body.Costumes[@params.costume].ColorVariants.Count + 1);
                if (prev != @params.costumeSkin) pending++;
            }
            
            if (variability.Hair && pending < maxVariant)
            {
                var prev = @params.hair;
                @params.hair = RandomElement(constructor.Hairs);
                if (prev != @params.hair) pending++;
            }

            if (variability.HairColor && pending < maxVariant && body != null)
            {
                var prev = @params.hairColor;
                @params.hairColor = RandomElement(body.HairColors.Count);
                if (prev != @params.hairColor) pending++;
            }

            if (variability.Head && pending < maxVariant)
            {
                var prev = @params.head;
                @params.head = RandomElement(faces);
                if (prev != @params.head) pending++;
            }

            // Uses the head index just drawn, and draws 0 to Count, where 0 means the base face.
            if (variability.HeadStyle && pending < maxVariant &&  faces.Variants[@params.head].Variants.Count > 0)
            {
                var prev = @params.headStyle;
                @params.headStyle = RandomElement(faces.Variants[@params.head].Variants.Count + 1);
                if (prev != @params.headStyle) pending++;
            }
            
            if (variability.Limb && pending < maxVariant)
            {
                var prev = @params.limb;
                @params.limb = RandomElement(body.Limbs);
                if (prev != @params.limb) pending++;
            }

            if (variability.Eye && pending < maxVariant)
            {
                var prev = @params.eye;
                @params.eye = RandomElement(constructor.Eyes);
                if (prev != @params.eye) pending++;
            }

            if (variability.Ear && pending < maxVariant)
            {
                var prev = @params.ear;
                @params.ear = RandomElement(constructor.Ears);
                if (prev != @params.ear) pending++;
            }

            if (variability.EarPattern && pending < maxVariant)
            {
                var prev = @params.earPattern;
                @params.earPattern = RandomElement(constructor.Conf.Ears.Length);
                if (prev != @params.earPattern) pending++;
            }

            if (variability.Nose && pending < maxVariant)
            {
                var prev = @params.nose;
                @params.nose = RandomElement(constructor.Noses);
                if (prev != @params.nose) pending++;
            }

            if (variability.Mouth && pending < maxVariant)
            {
                var prev = @params.mouth;
                @params.mouth = RandomElement(constructor.Mouths);
                if (prev != @params.mouth) pending++;
            }

            // Piece flags beyond the constructor's piece count are ignored.
            if (variability.Pieces != null)
            {
                for (var i = 0; i < variability.Pieces.Length; i++)
                {
                    if (variability.Pieces[i] && pending < maxVariant && i < constructor.Pieces.Length)
                    {
                        var prev = @params.pieces[i];
                        @params.pieces[i] = RandomElement(constructor.Pieces[i]);
                        if (prev != @params.pieces[i]) pending++;
                    }
                }
            }
            
            if (variability.PiecePatterns != null)
            {
                for (var i = 0; i < variability.PiecePatterns.Length; i++)
                {
                    // Gated by the PiecePatterns flags and bounded by the pieces count, as the
                    // pieces loop above.
                    if (variability.PiecePatterns[i] && pending < maxVariant && i < constructor.Pieces.Length)
                    {
                        var prev = @params.piecePatterns[i];
                        @params.piecePatterns[i] = RandomElement(constructor.Conf.Pieces[i].Length);
                        if (prev != @params.piecePatterns[i]) pending++;
                    }
                }
            }
            
            /* Finalize */
            this.@params = @params;
            // The same values are already stored in the field, so callers can use either.
            return @params;
        }


        /// <summary>
        /// Draws a full new set of params from the generator, inside Common.Unity.Dispatcher.Apply,
        /// after applying any custom race, character, seed or gender flag. It returns default
        /// params, also storing them, when the constructor has no Configuration.
        /// </summary>
        public PersonaResultParams Randomize(AlienRace customRace = null, StoryCharacter customCharacter = null, uint? customSeed = null, bool? customGenderLess = false)
        {
            return Common.Unity.Dispatcher.Apply(() =>
            {
                if (customRace != null)
                {
                    race = customRace;
                }

                if (customCharacter != null)
                {
                    character = customCharacter;
                }

                if (customSeed.HasValue && customSeed.Value != 0u)
                {
                    Seed = customSeed.Value;
                }

                // customGenderLess defaults to false rather than null, so a call that omits it
                // sets genderLess to false.
                if (customGenderLess.HasValue)
                {
                    genderLess = customGenderLess.Value;
                }

                

                var constructor = race.Constructor;
                if (constructor?.Configuration == null)
                {
                    return @params = default;
                }
                var customCharacterFaces = constructor.Hairs;
                var hairFacialsDS = constructor.HairFacials;
                var eyeSpec = constructor.Eyes;
                var eyesSpecExtra = constructor.EyesExtra;
                var customCharacterBrows = constructor.Brows;
                var noses = constructor.Noses;
                var mouths = constructor.Mouths;
                
                // Character overrides replace the hair, facial hair, eye, extra eye, brow, nose
                // and mouth sets only when the character belongs to the current race.
                if (character && character.Race == race)
                {
                    if (character.RaceCustomHairs)
                    {
                        customCharacterFaces = character.RaceCustomHairs;
                    }
                    
                    if (character.RaceCustomHairFacials)
                    {
                        hairFacialsDS = character.RaceCustomHairFacials;
                    }

                    if (character.RaceCustomEyes)
                    {
                        eyeSpec = character.RaceCustomEyes;
                    }

                    if (character.RaceCustomEyesExtra.Count > 0)
                    {
                        eyesSpecExtra = character.RaceCustomEyesExtra;
                    }

                    if (character.RaceCustomBrows)
                    {
                        customCharacterBrows = character.RaceCustomBrows;
                    }

                    if (character.RaceCustomNoses)
                    {
                        noses = character.RaceCustomNoses;
                    }

                    if (character.RaceCustomMouths)
                    {
                        mouths = character.RaceCustomMouths;
                    }
                }
                
                var species = race.Species.Data;
                var appearance = race.Species.Appearance;
                // C# object initializers run in written order, so these fields are drawn from the
                // generator in this order, and any reordering changes every persona for a given
                // seed. Upper bounds are exclusive: height with min 10 and max 15 draws 10 to 14,
                // or 12 with heightConstantly, by integer division. earDistance is not drawn but
                // read from the ears' "MaxDistance" option, with 6 passed as the fallback.
                @params = new PersonaResultParams
                {
                    skin = body != null ? RandomElement(body.Skins.Count) : -1,
                    hairColor = body != null ? RandomElement(body.HairColors.Count) : -1,
                    head = RandomElement(faces),
                    headStyle = 0,
                    costume = RandomElement(body.Costumes),
                    limb = RandomElement(body.Limbs),
                    limbExtra = new int[body.LimbsExtra?.Count ?? 0],
                    neck = RandomElement(body.Necks),
                    hair = RandomElement(customCharacterFaces),
                    hairFacial = RandomElement(hairFacialsDS),
                    ear = RandomElement(constructor.Ears),
                    earExtra = new int[constructor.EarsExtra?.Count ?? 0],
                    earDistance = constructor.Ears != null ? constructor.Ears.GetIntOption("MaxDistance", 6) : 0,
                    eye = RandomElement(eyeSpec),
                    eyeExtra = new int[eyesSpecExtra?.Count ?? 0],
                    eyeDistance = eyeSpec != null ? random.NextInt(eyeSpec.MaxDistance) : 0,
                    eyeColor = eyeSpec != null && eyeSpec.Colors != null ? RandomElement(eyeSpec.Colors.Count) : -1,
                    brow = RandomElement(customCharacterBrows),
                    nose = RandomElement(noses),
                    mouth = RandomElement(mouths),
                    mouthAnim = RandomElement(constructor.MouthAnimations.Count),
                    eyePattern = RandomElement(constructor.Conf.EyePatterns.Length),
                    nosePattern = RandomElement(constructor.Conf.Nose.Length),
                    mouthPattern = RandomElement(constructor.Conf.Mouth.Length),
                    earPattern = RandomElement(constructor.Conf.Ears.Length),
                    hairFacialPattern = RandomElement(constructor.Conf.HairFacials.Length),
                    limbPattern = RandomElement(constructor.Conf.Limbs.Length),
                    height = heightConstantly? (appearance.Height.min + appearance.Height.max) / 2: random.NextInt(appearance.Height.min, appearance.Height.max),
                    neckHeight = random.NextInt(body.MinNeckHeight, body.MaxNeckHeight),
                    hairBaseOffset = random.NextInt(0, 5),
                    hairFrontFlipped = random.NextBool(),
                    hairBaseFlipped = random.NextBool(),
                    spaceStationView = 0,
                };

                // Head style and costume color are drawn after the initializer because their
                // ranges depend on the head and costume just chosen; the extra +1 leaves 0 for the
                // base look.
                if (faces.Variants[@params.head].Variants.Count > 0)
                {
                    @params.headStyle = RandomElement(faces.Variants[@params.head].Variants.Count + 1);
                }

                if (body.Costumes.Count > 0)
                {
                    @params.costumeSkin =  RandomElement(body.Costumes[@params.costume].ColorVariants.Count + 1);
                } 
                // The extra eye, ear and limb arrays were sized in the initializer, and here each
                // slot gets an index from its own set.
                if (eyesSpecExtra != null && eyesSpecExtra.Count > 0)
                {
                    for (int i = 0, ln = eyesSpecExtra.Count; i < ln; i++)
                    {
                        @params.eyeExtra[i] = RandomElement(eyesSpecExtra[i]);
                    }
                }

                if (constructor.EarsExtra != null && constructor.EarsExtra.Count > 0)
                {
                    for (int i = 0, ln = constructor.EarsExtra.Count; i < ln; i++)
                    {
                        @params.earExtra[i] = RandomElement(constructor.EarsExtra[i]);
                    }
                }

                if (body.LimbsExtra != null && body.LimbsExtra.Count > 0)
                {
                    for (int i = 0, ln = body.LimbsExtra.Count; i < ln; i++)
                    {
                        @params.limbExtra[i] = RandomElement(body.LimbsExtra[i]);
                    }
                }
                
                // Piece arrays are created only when the constructor has pieces, with one variant
                // and one pattern drawn per slot.
                if (constructor.Pieces != null && constructor.Pieces.Length > 0)
                {
                    @params.pieces = new int[constructor.Pieces.Length];
                    @params.piecePatterns = new int[constructor.Pieces.Length];
                    for (var i = 0; i < constructor.Pieces.Length; i++)
                    {
                        @params.pieces[i] = RandomElement(constructor.Pieces[i]);
                        @params.piecePatterns[i] = RandomElement(constructor.Conf.Pieces[i].Length);
                    }
                }

                return @params;
            });
        }

        /// <summary>
        /// These overloads return -1 for a null or empty set, which the builders read as no part.
        /// Otherwise they draw from 0 up to, but not including, the count.
        /// </summary>
        private int RandomElement(AlienRaceEyes alienRaceEyes)
        {
            if (alienRaceEyes == null || alienRaceEyes.Count == 0)
            {
                return -1;
            }
            return RandomElement(alienRaceEyes.Count);
        }

        private int RandomElement(List<AlienRaceNeck> alienRaceNecks)
        {
            if (alienRaceNecks == null || alienRaceNecks.Count == 0)
            {
                return -1;
            }
            return RandomElement(alienRaceNecks.Count);
        }

        private int RandomElement(List<AlienRaceCostume> alienRaceCostumes)
        {
            if (alienRaceCostumes == null || alienRaceCostumes.Count == 0)
            {
                return -1;
            }
            return RandomElement(alienRaceCostumes.Count);
        }

        private int RandomElement(AlienRaceFaces alienRaceFaces)
        {
            if (alienRaceFaces == null || alienRaceFaces.Count == 0)
            {
                return -1;
            }
            return RandomElement(alienRaceFaces.Count);
        }

        /// <summary>
        /// none lowers the range start to -1 so that no part can be drawn. With length 3 the draw
        /// is 0 to 2, or -1 to 2 with none.
        /// </summary>
        private int RandomElement(int length, bool none = false)
        {
            return random.NextInt(none ? -1 : 0, length);
        }

        private int RandomElement(AlienRaceBodyParts parts, bool none = false)
        {
            if (parts == null || parts.Count == 0)
            {
                return -1;
            }
            return random.NextInt(none ? -1 : 0, parts.Count);
        }

        /// <summary>
        /// Counts pieces through Variants.Count rather than a Count on the set itself.
        /// </summary>
        private int RandomElement(AlienRaceBodyPieces pieces, bool none = false)
        {
            if (pieces == null || pieces.Variants.Count == 0)
            {
                return -1;
            }
            return random.NextInt(none? -1 : 0, pieces.Variants.Count);
        }
    }
}

/*
 * Models one node of a research tree and the whole subtree below it: the constructor builds a
 * GameTech for every child spec, so calling it on the root spec gives the full tree. Each node
 * holds its research state: unlocked, researching, accumulated points and the research date.
 * Research, AddResearchPoints and Unlock move a node through that state, and each change calls
 * RefreshTech on the universe. Cost and research time are derived from the node's depth and the
 * number of things it unlocks. The many recursive finders walk only through unlocked branches to
 * merge what is already available, or scan the whole subtree to locate a node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Flight;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Tech;
using App.DataTypes.Trait;
using App.DB.Data;
using App.DB.Support;
using App.Game.Flight;
using App.Game.Inventory;
using App.Game.Support;
using App.Game.Trigger;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Tech
{
    /// <summary>
    /// One tree node with its research state; equality compares only the spec and the unlocked
    /// flag.
    /// </summary>
    public class GameTech : ITreeNodeData, ILoadableData<GameTechData>, ILinkable, IToRichText
    {
        readonly TechSpec spec;
    
        /// <summary>
        /// Null only for a root; GetLevel, IsCanResearch and the unknown-tech text all depend on
        /// walking this link.
        /// </summary>
        readonly GameTech parent;

        /// <summary>
        /// Filled once by the constructor from spec.Children, in spec order, so search order
        /// follows the spec.
        /// </summary>
        readonly List<GameTech> children = new List<GameTech>();
    
        bool unlocked;
    
        bool researching;

        /// <summary>
        /// Counts up to GetComplexity(); it is clamped there once reached and reset to 0 by
        /// BreakResearch and Lock.
        /// </summary>
        int researchingPoint;
    
        /// <summary>
        /// Lazy cache built on first read of AllUnlockedRaces; it is not rebuilt when the tree
        /// changes until RefreshAllUnlockedRaces is called.
        /// </summary>
        List<AlienRace> allUnlockedRaces;
        
        List<StoryDocument> allUnlockedDocuments;

        /// <summary>
        /// Null means never researched; it is saved as GameDate.Empty and turned back into null by
        /// LoadData.
        /// </summary>
        GameDate? researchedAt;

        #region Public Properties

        public GameTech Parent => parent;
        
        public bool IsUnlocked => unlocked;

        public bool IsLocked => !unlocked;

        /// <summary>
        /// A node can be started only when it is still locked, is not already running, and is
        /// either a root or has an unlocked parent.
        /// </summary>
        public bool IsCanResearch => (parent == null || parent.IsUnlocked) && IsLocked && !researching;

        public bool IsResearching => researching;
        
        public int ResearchingPoints => researchingPoint;

        public GameDate? ResearchedAt => researchedAt;
        
        public List<GameTech> Children => children;
        
        public TechSpec Spec => spec;

        /// <summary>
        /// Filled on first access and then reused; Refresh methods below replace the cached list.
        /// </summary>
        public List<AlienRace> AllUnlockedRaces => allUnlockedRaces ?? (allUnlockedRaces = FindAllUnlockedRaces());

        public List<StoryDocument> AllUnlockedDocuments => allUnlockedDocuments ?? (allUnlockedDocuments = FindAllUnlockedDocuments());

        #endregion
        
        public GameTech(TechSpec spec, GameTech parent = null)
        {
            // A null spec would fail every Spec access later, so it is rejected at construction.
            if (spec == null) throw new System.ArgumentNullException("spec");
        
            this.spec = spec;
            this.parent = parent;
            // The starting state comes from the spec; LoadData may overwrite it afterwards.
            this.unlocked = spec.Unlocked;

            // Recursion builds the whole subtree here, with each child pointing back to this node
            // as its parent.
            spec.Children.ForEach(techSpec => children.Add(new GameTech(techSpec, this)));
        }

        public GameResources GetCost()
        {
            // Example: complexity 144 with a main factor of 2 gives a main cost of 288; a second
            // factor of 2 and a secondary factor of 0.5 give a second cost of 144.
            float complexity = this.GetComplexity();
            
            GameResources resources = new GameResources();
            // A resource entry is added only when the spec names that resource, so an unset
            // resource is simply missing from the result.
            if (Spec.CostMainResource)
            {
                // 0f is passed as Apply's default, so the factor, and with it this cost, is 0 when
                // that default is used.
                float factor = Deps.StoryUniverse.Apply(it => it.TechTree.GetFactorFor(Spec.CostMainResource), 0f);
                resources.GetOrCreate(spec.CostMainResource).Set((int)(complexity * factor));
            }
            
            if (Spec.CostSecondResource)
            {
                float factor = Deps.StoryUniverse.Apply(it => it.TechTree.GetFactorFor(Spec.CostSecondResource), 0f);
                float secondFactor = Deps.StoryUniverse.Apply(it => it.TechTree.GetSecondaryFactorFor(Spec.CostSecondResource), 0f);
                // The second resource is scaled by two factors, and the float result is truncated
                // toward zero by the int cast.
                resources.GetOrCreate(spec.CostSecondResource).Set((int)(complexity * factor * secondFactor));
            }

            return resources;
        }

        public int GetComplexity()
        {
            // Each unlocked block adds 0.25, each element 0.2, each object 0.1 and each flight
            // spawner 0.05 to the spec's base factor.
            float complexity = Spec.ComplexityFactor;
            if (Spec.UnlockBlocks.Length > 0)
            {
                complexity += Spec.UnlockBlocks.Length * 0.25f;
            }
            
            if (Spec.UnlockElements.Length > 0)
            {
                complexity += Spec.UnlockElements.Length * 0.2f;
            }
            
            if (Spec.UnlockObjects.Length > 0)
            {
                complexity += Spec.UnlockObjects.Length * 0.1f;
            }
            
            if (Spec.UnlockFlightSpawners.Length > 0)
            {
                complexity += Spec.UnlockFlightSpawners.Length * 0.05f;
            }
            
            // Example: base factor 1 with 2 blocks and 1 element gives 1.7; at level 2 this is
            // 2^1.5 × 30 × 1.7 ≈ 144.2, truncated to 144. A root has level 0, so Pow gives 0 and
            // the floor of 15 applies.
            return Mathf.Max(15, (int)(Mathf.Pow(this.GetLevel(), 1.5f) * 30f * complexity));
        }

        public int GetLevel()
        {
            // Counts parent links, so a root is 0 and its direct children are 1.
            int level = 0;
            GameTech it = parent;
            while (it != null)
            {
                level += 1;
                it = it.parent;
            }
            return level;
        }

        bool Equals(GameTech other)
        {
            // Research progress and the research date are ignored, so two nodes that differ only
            // in those count as equal.
            return object.Equals(spec, other.spec) && unlocked == other.unlocked;
        }

        public void LoadData(GameTechData data)
        {
            // Specs are compared by reference; data saved for another node throws rather than
            // being applied.
            if (spec != data.Spec)
                throw new ArgumentException("data.spec is not valid value, " + spec.name + " != " + data.Spec.name);
            
            unlocked = data.Unlocked;
            researching = data.Researching;
            researchingPoint = data.ResearchingPoints;
            // An empty saved date maps back to null, the same "never researched" value ToData
            // writes out as GameDate.Empty.
            researchedAt = !data.ResearchedAt.IsEmpty() ? data.ResearchedAt : (GameDate?)null;
        }

        public GameTechData ToData()
        {
            return new GameTechData {
                Spec = Spec,
                Unlocked = unlocked,
                Researching = researching,
                ResearchingPoints = researchingPoint,
                ResearchedAt = researchedAt ?? GameDate.Empty
            };
        }

        ///<summary>
        /// Return <c>true</c>> if all parent (node data [any depth]) is unlocked.
        /// <example>
        /// Node data: Approximations of complex orbits (Radio Signal One) -> [Coordinates of Radio Signal One (Simple Orbits)] -> [NORAD status (Telescope)].
        /// If [NORAD status] is unlocked, then result is <c>true</c> for all nodes.
        /// If [NORAD status] is locked, then result is <c>false</c> for [Coordinates of Radio Signal One] and <c>false</c> for [Approximations of complex orbits].
        /// </example>
        /// </summary>
        public bool IsTreeUnlocked(bool includeHidden = true)
        {
            // The result is true only when this node and every descendant are unlocked; with
            // includeHidden false, hidden children and everything under them are skipped.
            if (!IsUnlocked)
            {
                return false;
            }

            foreach (var child in Children)
            {
                if (!includeHidden && child.spec.Hidden) continue;
                if (!child.IsTreeUnlocked(includeHidden))
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == GetType() && Equals((GameTech)obj);
        }

        public string ToRichText()
        {
            string stateText = "";
            // Unlocked wins over researching when both flags are set.
            if (IsUnlocked)
            {
                stateText = L18N.T("tech.state.researched.title");
            }
            else if (IsResearching)
            {
                stateText = L18N.T("tech.state.researching.title");
            }
            else
            {
                stateText = L18N.T("tech.state.not.researched.title");
            }
            
            List<string> texts = new List<string>
            {
                Spec.Title.Bolded(),
                stateText.Colored(Color.yellow),
                " ",
                Spec.Description.WordWrapped(55).Colored(Colors.LightGray)
            };

            // This branch is reached only for a locked, idle node whose parent exists and is still
            // locked, so Parent is never null here.
            if (IsLocked && !IsCanResearch && !IsResearching)
            {
                //for unknown techs show less information
                texts.Clear();
                texts.Add(L18N.T("tech.unknown").Bolded());
                texts.Add(L18N.T("tech.unknown.desc", Parent.Spec.Title.Bolded()));
            }
            else
            {
                texts.Add(" ");
                texts.Add(L18N.T("cost.label", GameCosts.Of(this).Links("  ")));
                texts.Add(L18N.T("research.time.label", GetComplexity().Bolded()));
            }
            // Empty entries, such as a missing description, are dropped before joining; the
            // single-space entries stay as blank separator lines.
            return string.Join("\n", texts.Where(it => !string.IsNullOrEmpty(it)));
        }


        public void Research()
        {
            // Calls that don't meet IsCanResearch do nothing; other nodes that are already
            // researching are left as they are.
            if (IsCanResearch)
            {
                researching = true;
                Deps.Universe.GetOrDefault?.RefreshTech();
            }
        }

        public void StopResearch()
        {
            // Accumulated points are kept, so research can be resumed later; BreakResearch
            // discards them instead.
            if (researching)
            {
                researching = false;
                Deps.Universe.GetOrDefault?.RefreshTech();
            }
        }

        public void BreakResearch()
        {
            researchingPoint = 0;
            researching = false;
            Deps.Universe.GetOrDefault?.RefreshTech();
        }

        public void AddResearchPoints(int count)
        {
            researchingPoint += count;
            // Example: complexity 30, 25 points stored, adding 10 gives 35, which is clamped to 30
            // and unlocks the node.
            if (researchingPoint >= GetComplexity())
            {
                researchingPoint = GetComplexity();
                Unlock();
            }
        }

        public float GetResearchProgress()
        {
            // Example: 15 points with a complexity of 30 gives 0.5; complexity is always at least
            // 15, so the division never divides by zero.
            return (float)researchingPoint / GetComplexity();
        }
        
        public void Lock()
        {
            // Only an unlocked node changes; locking also stops research and clears points, and
            // leaves researchedAt as it is.
            if (unlocked)
            {
                unlocked = false;
                researching = false;
                researchingPoint = 0;
                Deps.Universe.GetOrDefault?.RefreshTech();
            }
        }

        public void Unlock(bool withExtra = true)
        {
            // All side effects (date, traits, delivered cargo, inventory, shop and trigger
            // updates) run only on the first unlock; the state below is set on every call.
            if (!unlocked)
            {
                researchedAt = Deps.Universe.Apply(instance => instance.Now, default(GameDate));

                Deps.Protagonist.OnExists(instance =>
                {
                    foreach (PersonaTrait trait in Spec.NewProtagonistTraits)
                    {
                        instance.Visit.Nature.AddTrait(trait, instance.Visit);
                    }
                });
                
                Deps.Inventory.OnExists(instance =>
                {
                    // The delivery flight is skipped when the caller passes withExtra false or
                    // when the spec disables extras.
                    if (withExtra && !Spec.UnlockExtraDisabled)
                    {
                        GameInventory actualCargo = new GameInventory();

                        // Each unlocked station object is added with quantity 1.
                        Spec.UnlockObjects?.ForEach(it => actualCargo.Add(it, 1));
                        if (actualCargo.Count > 0)
                        {
                            GameFlightRadioSignal signal = new GameFlightRadioSignal
                            {
                                OnLanding = true,
                                RejectDisabled = true,
                                AutoAnswer = true,
                                PilotCharacter =
                                    Deps.StoryUniverse.Apply(it => it.GetCharacter("Chief Scientist"), null),
                                Messages = new[]
                                {
                                    L18N.T("gm.researched.new.tech.phrase1", Spec.Title.Bolded()) + " " + L18N.T("gm.delivered.samples.of.tech.phrase") + " " + actualCargo.ToRichText(", "),
                                    Spec.Description
                                }
                            };

                            // When the inventory shop is available, the flight is still sent but
                            // carries no radio signal.
                            if (Deps.InventoryShop.Apply(it => it.IsAvailable, false))
                            {
                                signal = null;
                            }

                            GameFlight flight = new GameFlight
                            {
                                Inventory = actualCargo,
                                From = Deps.StoryUniverse.Apply(it => it.GetPlanet("Earth"), null),
                                Personas = null,
                                FlightTime = 10,
                                SpaceShip = "Lab Crafter-X199",
                                FlightDays = 1,
                                RequestRadioSignal = signal
                            };
                            flight.Accept();
                            Deps.Universe.Get.MigrationFlow.AddFlight(flight);
                        }
                    }

                    // These objects go straight into the existing inventory, whatever withExtra is
                    // set to.
                    Spec.NewInventoryObjects?.ForEach(it => instance.Add(it, 1));
                });

                Deps.InventoryShop.OnExists(instance => instance.Update());
                Deps.TriggerManager.OnExists(instance => instance.UnlockTech(this));
            }

            unlocked = true;
            researching = false;
            // Points are set to full complexity so that GetResearchProgress reports 1 after any
            // unlock, including one without research.
            researchingPoint = GetComplexity();
            Deps.Universe.OnExists(instance => instance.RefreshTech());
        }

        public bool CanUnlockWithFee(GameProtagonist protagonist)
        {
            GameResources needResources = GameCosts.Of(this);
            // A missing protagonist counts as able to pay, so the tech can be unlocked without any
            // fee.
            return !protagonist || protagonist.Resources.Has(needResources);
        }

        public bool UnlockByProtagonist(GameProtagonist protagonist)
        {
            if (!CanUnlockWithFee(protagonist))
            {
                return false;
            }
            if (protagonist)
            {
                // The cost is deducted only when a protagonist exists, after the affordability
                // check above has passed.
                protagonist.Spend(GameCosts.Of(this));
            }
            Unlock(true);
            return true;
        }

        public string GetNodeText()
        {
            return Spec.GetNodeText();
        }

        public string GetNodeExtraText()
        {
            return Spec.GetNodeExtraText();
        }

        public Sprite GetNodeImage()
        {
            return Spec.GetNodeImage();
        }

        public IEnumerable<ITreeNodeData> GetNodeChildren()
        {
            return children;
        }

        #region Racing Merger
        public void RefreshAllUnlockedRaces()
        {
            // Must be called after unlock changes for AllUnlockedRaces to reflect them.
            allUnlockedRaces = FindAllUnlockedRaces();
        }

        List<AlienRace> FindAllUnlockedRaces()
        {
            List<AlienRace> unlocks = new List<AlienRace>();
            // A locked node contributes nothing and stops the descent, so the races of unlocked
            // nodes under a locked one are left out.
            if (unlocked)
            {
                unlocks.AddRange(Spec.UnlockRaces);
                // A race listed by several nodes appears once per node; the list is not
                // de-duplicated.
                Children.Where(tech => tech.unlocked).ForEach(tech => unlocks.AddRange(tech.FindAllUnlockedRaces()));
            }
            return unlocks;
        }
        #endregion

        #region StationBlocks merger
        public List<StoryStationBlock> FindAllUnlockedBlocks()
        {
            List<StoryStationBlock> unlocks = new List<StoryStationBlock>();
            if (unlocked)
            {
                unlocks.AddRange(Spec.UnlockBlocks);
                // Same walk as the race merger: only unlocked children are visited, so each result
                // comes from a connected unlocked part of the tree.
                Children.Where(it => it.unlocked).ForEach(it => unlocks.AddRange(it.FindAllUnlockedBlocks()));
            }
            return unlocks;
        }
        #endregion

        #region Documents merger
        public void RefreshAllUnlockedDocuments()
        {
            allUnlockedDocuments = FindAllUnlockedDocuments();
        }

        List<StoryDocument> FindAllUnlockedDocuments()
        {
            List<StoryDocument> unlocks = new List<StoryDocument>();
            if (unlocked)
            {
                unlocks.AddRange(Spec.UnlockDocuments);
                Children.Where(it => it.unlocked).ForEach(it => unlocks.AddRange(it.FindAllUnlockedDocuments()));
            }
            return unlocks;
        }
        #endregion

        #region StationObjects merger
        public List<StoryStationObject> FindAllUnlockedObjects()
        {
            List<StoryStationObject> unlocks = new List<StoryStationObject>();
            if (unlocked)
            {
                unlocks.AddRange(Spec.UnlockObjects);
                Children.Where(it => it.unlocked).ForEach(it => unlocks.AddRange(it.FindAllUnlockedObjects()));
            }
            return unlocks;
        }
        #endregion

        #region FlightSpawners
        public ISet<FlightSpawnerSpec> FindAllUnlockedFlightSpawners()
        {
            // A set, so a spawner unlocked by several nodes is listed once.
            HashSet<FlightSpawnerSpec> unlocks = new HashSet<FlightSpawnerSpec>();
            if (unlocked)
            {
                Spec.UnlockFlightSpawners.ForEach(it => // string oid 
                {
                    // Each entry is looked up by its identifier in the content store; entries it
                    // does not resolve are left out.
                    FlightSpawnerSpec spawner = Deps.ContentStore.Apply(instance => instance.Find<FlightSpawnerSpec>(it, true), null);
                    if (spawner != null)
                    {
                        unlocks.Add(spawner);    
                    }
                });
                Children.Where(it => it.unlocked).ForEach(it => it.FindAllUnlockedFlightSpawners().ForEach(el => unlocks.Add(el)));
            }

            return unlocks;
        }
        #endregion

        #region ValueElements

        public int FindElementValue(StoryElement element)
        {
            // Gives the largest value among the element's default and every unlocked node in this
            // unlocked subtree that targets it. Example: default 1, this node 3, a child 5 gives
            // 5.
            int value = element.DefaultValue;
            if (unlocked)
            {
                if (Spec.ValueElement == element && Spec.Value > value)
                {
                    value = Spec.Value;
                }
                
                Children.Where(it => it.unlocked).ForEach(it =>
                {
                    int childValue = it.FindElementValue(element);
                    if (childValue > value)
                    {
                        value = childValue;
                    }
                });
            }
            return value;
        }
        #endregion
        
        // MARK: Tech Tree Find 

        public GameTech FindTechByUnlockObject(StoryStationObject stationObject)
        {
            // Searches depth-first with this node first and returns the first match whatever its
            // lock state, or null.
            if (Spec.UnlockObjects.Contains(stationObject)) return this;
            foreach (GameTech child in Children)
            {
                GameTech it = child.FindTechByUnlockObject(stationObject);
                if (it != null) return it;
            }
            return null;
        }
        
        public GameTech FindTechByUnlockBlock(StoryStationBlock stationBlock)
        {
            if (Spec.UnlockBlocks.Contains(stationBlock)) return this;
            foreach (GameTech child in Children)
            {
                GameTech it = child.FindTechByUnlockBlock(stationBlock);
                if (it != null) return it;
            }
            return null;
        }

        public GameTech FindTechByUnlockElement(string element)
        {
            // Element names are compared ignoring case, against the name of each element asset.
            if (Spec.UnlockElements.Any(storyElement => string.Equals(storyElement.name, element, StringComparison.OrdinalIgnoreCase))) return this;
            foreach (GameTech child in Children)
            {
                GameTech it = child.FindTechByUnlockElement(element);
                if (it != null) return it;
            }
            return null;
        }

        public GameTech FindTechByNotUnlockedElementValue(StoryElement element)
        {
            // Finds the first locked node, in depth-first order, that sets a value for this
            // element; unlocked matches are passed over.
            if (!IsUnlocked && Spec.ValueElement == element) return this;
            foreach (GameTech child in Children)
            {
                GameTech it = child.FindTechByNotUnlockedElementValue(element);
                if (it != null) return it;
            }

            return null;
        }

        public GameTech FindTechBySpecName(string specName)
        {
            if (spec.name == specName) return this;
            foreach (GameTech child in Children)
            {
                GameTech it = child.FindTechBySpecName(specName);
                if (it != null) return it;
            }
            return null;
        }

        public IDictionary<TechSpec, GameTech> GetAll()
        {
            // Each also visits this node, so the initializer entry is written again with the same
            // value; if several nodes share a spec, the last one visited wins.
            Dictionary<TechSpec, GameTech> dic = new Dictionary<TechSpec, GameTech> { [Spec] = this };
            Each(tech => dic[tech.Spec] = tech);
            return dic;
        }

        public List<GameTech> FindCanBeResearching(bool includeHidden = false)
        {
            List<GameTech> result = new List<GameTech>();
            // True when the node is visible or hidden nodes are requested; the non-short-circuit |
            // gives the same result as || here.
            bool hidden = !Spec.Hidden | includeHidden;
            // A researchable node ends the search on its branch, so its children, which are locked
            // by definition, are never listed.
            if (IsCanResearch && !IsUnlocked)
            {
                if (hidden)
                {
                    result.Add(this);
                }
            }
            else if (IsUnlocked && hidden)
            {
                // if we unlocked this node, then we should go deeper in the tree
                foreach (GameTech child in Children)
                {
                    result.AddRange(child.FindCanBeResearching(includeHidden));
                }
            }
            return result;
        }

        public IEnumerable<GameTech> FindCanBeResearchingAndUnlockWithFee(bool includeHidden = false)
        {
            List<GameTech> foundTechs = FindCanBeResearching(includeHidden);
            GameProtagonist protagonist = Deps.Protagonist.GetOrDefault;
            // Filtered lazily, so affordability is checked at enumeration time; with no
            // protagonist every candidate passes.
            return foundTechs.Where(it => it.CanUnlockWithFee(protagonist)); 
        }

        public GameTech FindLastResearched()
        {
            // A branch is skipped only when it has neither a date nor the unlocked flag; a locked
            // node that still has a date (for example after Lock) is still searched.
            if (!researchedAt.HasValue && !unlocked) return null;
            GameTech result = this;
            foreach (GameTech child in Children)
            {
                if (!child.researchedAt.HasValue && !child.unlocked) continue;
                
                GameTech childResult = child.FindLastResearched();
                if (childResult != null && childResult.researchedAt.HasValue)
                {
                    if (result.researchedAt.HasValue)
                    {
                        // Dates equal to the current best do not replace it, so on a tie the node
                        // met first in depth-first order is kept.
                        if (!childResult.researchedAt.Value.IsAfter(result.researchedAt.Value)) continue;
                    }
                    result = childResult;
                }
            }
            // An unlocked node without a date is never returned itself, though a dated descendant
            // of it can be.
            return result.researchedAt.HasValue ? result : null;
        }

        public GameTech FindResearchingTech()
        {
            // Returns the first researching node in depth-first order; if several are researching,
            // the others are not reported.
            if (researching) return this;
            foreach (GameTech child in Children)
            {
                GameTech it = child.FindResearchingTech();
                if (it != null) return it;
            }
            return null;
        }

        public void Each(Action<GameTech> onEach)
        {
            // Pre-order: the node is visited before its children, and a null action visits
            // nothing.
            onEach?.Invoke(this);
            if (Children != null && onEach != null)
            {
                foreach (GameTech tech in Children)
                {
                    tech.Each(onEach);
                }
            }

        }

        #region ILinkable

        public string GetLinkID()
        {
            // The same link id is returned for every tech node.
            return "tech";
        }

        public string GetLinkName()
        {
            return Spec.Title;
        }

        public string GetLinkSignName()
        {
            return this.GetLinkName();
        }

        public Sprite GetLinkIcon()
        {
            return Spec.Icon;
        }

        public Color? GetLinkColor()
        {
            return null;
        }
        #endregion
    }
}

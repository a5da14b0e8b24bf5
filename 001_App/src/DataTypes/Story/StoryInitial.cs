/*
 * Unity asset holding a story's starting configuration: calendar date, protagonist resources,
 * station generation, unlocked techs, radar, inventory objects and three percentage factors. The
 * three helper methods apply those factors. A factor of 100 leaves a value unchanged, 50 halves it
 * and 200 doubles it.
 */
using App.BehaviourX;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Tech;
using App.Game;
using UnityEngine;

namespace App.DataTypes.Story {
    [CreateAssetMenu(fileName = "Story Initial", menuName = "Story/Story Initial", order = 0)]
    public class StoryInitial : ScriptableObject {
        [SerializeField] private int year = 3000;
        [SerializeField] private int month = 1;
        [SerializeField] private int day = 1;
        [SerializeField] private GameResources protagonistResources = null;
        [SerializeField] private int taxFactor = 100;
        [SerializeField] private int researchingComplexityFactor = 100;
        [SerializeField] private int costFactor = 100;
        [SerializeField] private GameUniverseStationGeneration stationGeneration = null;
        [SerializeField] private TechSpec[] unlockedTechs = null;
        [SerializeField] private int maxNegativeDayBalance = 3;
        [SerializeField] [Space] private RadarSpec radar = null;
        [SerializeField] private StoryStationObject[] inventoryStationObjects = null;

        public int Day => day;

        public int Month => month;

        public int Year => year;

        public GameResources ProtagonistResources => protagonistResources;

        public GameUniverseStationGeneration StationGeneration => stationGeneration;

        public TechSpec[] UnlockedTechs => unlockedTechs;
        
        public int MaxNegativeDayBalance => maxNegativeDayBalance;

        public int TaxFactor => taxFactor;
        
        public int ResearchingComplexityFactor => researchingComplexityFactor;
        
        public int CostFactor => costFactor;
        
        public RadarSpec Radar => radar;

        public StoryStationObject[] InventoryStationObjects => inventoryStationObjects;
        
        /// <summary>
        /// Nothing is returned, so the effect lies in what Mul does to the passed object. The float
        /// cast keeps the ratio fractional, since integer division would turn a factor of 150 into
        /// 1.
        /// </summary>
        public void ApplyTaxFactor(GameResources taxes) {
            taxes.Mul((float) taxFactor / 100f);
        }
        
        public void ApplyCostFactor(GameResources cost) {
            cost.Mul((float) costFactor / 100f);
        }
        
        /// <summary>
        /// Scales the value and then rounds it to an int. Mathf.RoundToInt sends halves to the even
        /// neighbour: complexity 7 with factor 150 gives 10.5 and returns 10, while 9 gives 13.5
        /// and returns 14.
        /// </summary>
        public int GetComplexityOfResearching(int complexity) {
            return Mathf.RoundToInt(complexity * ((float) researchingComplexityFactor / 100f));
        }
    }
}

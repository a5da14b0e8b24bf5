/*
 * Result types and ScriptableObject base classes for the two kinds of incident source. A factory's
 * Produce returns the incident itself inside IncidentProductionResult. A maker's Make posts its
 * own incident and returns only a made flag and a score in IncidentMakerResult. Both Made methods
 * cap NegativeScore at 1 but leave values below it untouched. The maker base class also stores a
 * per-visit "used" flag keyed by the concrete type's full name.
 */
namespace App.Game.Incident.Maker
{
    public struct IncidentProductionResult
    {
        /// <summary>
        /// IsMade comes from Incident being non-null, so Made(null, ...) also reports IsMade false.
        /// </summary>
        public static IncidentProductionResult NotMade()
        {
            return new IncidentProductionResult
            {
                Incident = null
            };
        }

        public static IncidentProductionResult Made(GameIncident incident, float negativeScore = 0)
        {
            return new IncidentProductionResult
            {
                Incident = incident, 
                NegativeScore = UnityEngine.Mathf.Min(1, negativeScore)
            };
        }

        public bool IsMade => Incident != null;

        public GameIncident Incident { get; private set; }

        public float NegativeScore { get; private set; }
    }
    
    
    public abstract class AbstractIncidentFactory : UnityEngine.ScriptableObject
    {
        /// <summary>
        /// Radar is 0, and the values after it are numbered 1 to 4 implicitly, in declaration
        /// order.
        /// </summary>
        public enum Category
        {
            Radar = 0,
            ALL_STATION_OBJECTS,
            OPTIONAL,
            ALL_SCIENCES,
            ALL_VISITS
        }
        
        
        [UnityEngine.SerializeField] private bool disabled;
        
        
        public abstract IncidentProductionResult Produce();
        
        
        public bool Disabled => disabled;
        
        /// <summary>
        /// Defaults to no categories.
        /// </summary>
        public virtual Category[] Categories { get; } = new Category[0];
        
        public virtual Common.Types.RangeFloatValue PossibleNegativeScore { get; } =
            new Common.Types.RangeFloatValue
            {
                min = 0,
                max = 0
            };

        /// <summary>
        /// Per-factory default of 5; makers use AmountPer100Days instead.
        /// </summary>
        public virtual int AmountPer100 { get; } = 5;
    }
    
    
    
    public struct IncidentMakerResult
    {
        /// <summary>
        /// NegativeScore is left at its default of 0.
        /// </summary>
        public static IncidentMakerResult NotMade()
        {
            return new IncidentMakerResult
            {
                IsMade = false
            };
        }

        public static IncidentMakerResult Made(float negativeScore = 0)
        {
            return new IncidentMakerResult
            {
                IsMade = true,
                NegativeScore = UnityEngine.Mathf.Min(1, negativeScore)
            };
        }

        public bool IsMade { get; private set; }
        
        public float NegativeScore { get; private set; }
    }
    
    
    public abstract class AbstractIncidentMaker : UnityEngine.ScriptableObject
    {
        [UnityEngine.SerializeField] private bool disabled;
        
        
        public abstract IncidentMakerResult Make();
        
        
        #region Used helper

        protected void MarkAsUsed(GamePersonaVisit visit)
        {
            // The key is the concrete type name, so every instance of one maker class shares a
            // single flag per visit, while different subclasses never collide.
            string key = GetType().FullName;
            visit.SetData(key, true);
        }

        protected bool IsMarkedAsUsed(GamePersonaVisit visit)
        {
            string key = GetType().FullName;
            // Visits that were never marked fall back to false.
            return (bool)visit.GetData(key, false);
        }
        #endregion
        
        #region Abstract
        
        public bool Disabled => disabled;
        
        
        /// <summary>
        /// The default is a one-element array holding that type's default value, not an empty
        /// array.
        /// </summary>
        public virtual GameIncidentShowTime[] ShowTimes { get; } = new GameIncidentShowTime[1];

        public virtual Common.Types.RangeFloatValue PossibleNegativeScore { get; } = 
            new Common.Types.RangeFloatValue
            {
                min = 0,
                max = 0
            };
        
        /// <summary>
        /// Subclasses override this; for example, the bad-news maker uses 20 and the garbage maker
        /// 3.
        /// </summary>
        public virtual int AmountPer100Days { get; } = 5;
       
        
        #endregion
    }
}

using UnityEngine;

namespace App.Game.Station
{

    /// <summary>
    /// Интерес посещения объекта станции заинтересованными посетителями станции.
    /// </summary>
    [CreateAssetMenu(fileName = "StationInterestPoint", menuName = "Story/Station Interest Point")]
    public class StationInterestPoint : ScriptableObject
    {
        [SerializeField] private float globalVisitPerDay;

        /// <summary>
        /// Кол-во посетителей в день.
        /// </summary>
        public float GlobalVisitPerDay
        {
            get => globalVisitPerDay;
            set => globalVisitPerDay = value;
        }

        /// <summary>
        /// Кол-во дней, чтоб объект посетили 1 раз.
        /// </summary>
        public int DaysForOneVisit
        {
            get
            {
                // At more than one visit a day the answer is capped at 1 day.
                if (globalVisitPerDay > 1)
                {
                    return 1;
                }

                // e.g. 0.25 visits a day gives 4 days and 0.3 gives 3. Zero makes 1f / 0 infinite,
                // and RoundToInt of that does not give a meaningful day count.
                return Mathf.RoundToInt(1f / globalVisitPerDay);
            }
        }

    }

}

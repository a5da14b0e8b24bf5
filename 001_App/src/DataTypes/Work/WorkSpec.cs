/*
 * Describes a job as an editor asset: its title, salary, fire cost, worker trait, race and trait
 * restrictions, worker goal, sprites, and working and break hours. Its time checks each read
 * GameDate.Now and compare its Hour with these whole-hour settings. The defaults describe a 9 to
 * 18 day with a break from 13 to 14.
 */
using App.BehaviourX;
using Common.Types;
using App.DataTypes.Trait;
using App.Game;
using Common;
using Common.Audio;
using Common.Ext;
using Common.Types;
using Common.Unity;
using Common.UX;
using UnityEngine;

namespace App.DataTypes.Work
{
    [CreateAssetMenu(
        fileName = "WorkSpec",
        menuName = "Work/Spec"
    )]
    public class WorkSpec : ScriptableObject
    {
        [SerializeField] private string title;

        [SerializeField] private GameResources salary = new();
        [SerializeField] private GameResources fireCost = new();

        [SerializeField] private PersonaTrait workerTrait;
        [SerializeField] private AlienRace[] onlyRaces;
        [SerializeField] private PersonaTrait[] onlyPersonaTraits;

        [SerializeField] private int startHour = 9;
        [SerializeField] private int endHour = 18;
        [SerializeField] private int breakStartHour = 13;
        [SerializeField] private int breakEndHour = 14;

        /// <summary>
        /// Goal string for workers; defaults to "WORK".
        /// </summary>
        [SerializeField] private string workerGoal = "WORK";

        [Space]
        [SerializeField] private Sprite icon;
        [SerializeField] private Sprite hatSprite;

        /// <summary>
        /// A blank title falls back to the translated asset name, while the setter stores the raw
        /// string, which is translated on read.
        /// </summary>
        public string Title { get => string.IsNullOrWhiteSpace(title) ? name.T() : title.T(); set => title = value; }
        public GameResources Salary { get => salary; set => salary = value; }
        public GameResources FireCost { get => fireCost; set => fireCost = value; }
        public PersonaTrait WorkerTrait { get => workerTrait; set => workerTrait = value; }

        public string WorkerGoal { get => workerGoal; set => workerGoal = value; }
        public AlienRace[] OnlyRaces { get => onlyRaces; set => onlyRaces = value; }
        public PersonaTrait[] OnlyPersonaTraits { get => onlyPersonaTraits; set => onlyPersonaTraits = value; }
        public int StartHour { get => startHour; set => startHour = value; }
        public int EndHour { get => endHour; set => endHour = value; }
        public int BreakStartHour { get => breakStartHour; set => breakStartHour = value; }
        public int BreakEndHour { get => breakEndHour; set => breakEndHour = value; }
        public Sprite Icon { get => icon; set => icon = value; }
        public Sprite HatSprite { get => hatSprite; set => hatSprite = value; }

        /// <summary>
        /// The window opens one hour before startHour and closes at endHour (exclusive), with break
        /// hours removed. With the defaults, hours 8 to 12 and 14 to 17 return true, while 13
        /// (break) and 18 return false.
        /// </summary>
        public bool IsNowWorkingTime()
        {
            var now = GameDate.Now;

            if (now.Hour < startHour - 1 || now.Hour >= endHour)
                return false;

            if (IsBreakTime())
                return false;

            return true;
        }

        /// <summary>
        /// Inclusive at EndHour: with the default of 18, hour 18 and every later hour return true.
        /// </summary>
        public bool IsNowTimeOfEndWorkingDay()
        {
            if (GameDate.Now.Hour >= EndHour)
                return true;

            return false;
        }

        /// <summary>
        /// True strictly before StartHour. With the defaults, hour 8 is both before the working day
        /// and inside IsNowWorkingTime's early window.
        /// </summary>
        public bool IsNowTimeOfBeforeWorkingDay()
        {
            if (GameDate.Now.Hour < StartHour)
                return true;

            return false;
        }

        /// <summary>
        /// Half-open range from BreakStartHour to BreakEndHour. Equal values mean there is never a
        /// break, and with the defaults only hour 13 counts.
        /// </summary>
        public bool IsBreakTime()
        {
            var now = GameDate.Now;

            if (now.Hour >= BreakStartHour && now.Hour < BreakEndHour)
                return true;

            return false;
        }
    }
}

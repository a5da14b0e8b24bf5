/*
 * Adds a new wanted violator drawn from the current visits and announces it. This happens only
 * while at least two visitors are not yet violators and fewer than four wanted entries exist. One
 * of three announcements is rolled and invoked: news plus mail, a radio signal, or mail with its
 * flag set to true.
 */
using System.Linq;
using App.DataTypes.Story;
using Common;
using Common.Types;
using UnityEngine;

namespace App.Game.Incident.Maker
{
    [CreateAssetMenu(fileName = "NewViolatorIncidentMaker", menuName = "Game/IncidentMaker/NewViolatorIncidentMaker")]
    public class NewViolatorIncidentMaker : AbstractIncidentMaker
    {
        public override int AmountPer100Days => 15;

        public override IncidentMakerResult Make()
        {
            var visitSize = Deps.Universe.GetOrDefault?.Migration.Visits
                .Count(it => it.IsVisitor && !it.IsViolator);
            if (visitSize < 2)
            {
                return IncidentMakerResult.NotMade();
            }

            var violatorWantedSize = Deps.ViolatorManager.GetOrDefault?.ViolatorWanteds.Count ?? 0;
            // The wanted entries are counted before spawning, so the score below uses the earlier
            // count.
            if (violatorWantedSize >= 4)
            {
                return IncidentMakerResult.NotMade();
            }

            var wanted = Deps.ViolatorManager.GetOrDefault?.SpawnViolatorWantedByNowVisits();
            if (wanted is not null)
            {
                new GameDice<System.Action>()
                    .Facet(() =>
                    {
                        Deps.ViolatorManager.GetOrDefault?.TellNewsAboutViolator(wanted);
                        Deps.ViolatorManager.GetOrDefault?.TellMailAboutViolator(wanted);
                    }, 40)
                    .Facet(() => { Deps.ViolatorManager.GetOrDefault?.TellRadioSignalAboutViolator(wanted); }, 35)
                    .Facet(() => { Deps.ViolatorManager.GetOrDefault?.TellMailAboutViolator(wanted, true); }, 25)
                    .Roll().Invoke();

                // The score grows with the violator's negativity and the existing wanted count:
                // negativity 0.7 with 2 wanteds gives 0.2 + 0.1 = 0.3.
                return IncidentMakerResult.Made(wanted.Info.Trait.Score.Negativity / 3.5f + violatorWantedSize * 0.05f);
            }

            return IncidentMakerResult.NotMade();
        }

        public override RangeFloatValue PossibleNegativeScore { get; } = new() { min = 0.15f, max = 0.75f };
    }
}

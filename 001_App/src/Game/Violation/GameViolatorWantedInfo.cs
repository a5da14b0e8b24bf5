/*
 * Describes a wanted violator's appearance (race and seed) and character trait, plus five flags
 * saying which personal details are publicly known. RandomizeKnown decides which flags are set,
 * and KnownCount reports how many are. ToRichText turns only the known details into a news text,
 * fetching each detail from the faker service using the seed and race.
 */
using System;
using System.Linq;
using App.DataTypes;
using App.Game.Visit;
using App.DataTypes.Trait;
using Common.Ext;
using Common.Types;
using Common.UX;
using Game;

namespace App.Game.Violation
{
    /// <summary>
    /// Serializable so it can be stored inside GameViolatorWanted, which holds it in its Info
    /// field.
    /// </summary>
    [Serializable]
    public class GameViolatorWantedInfo : IToRichText
    {
        /// <summary>
        /// Внешность преступника: вид.
        /// </summary>
        public AlienRace Race;

        /// <summary>
        /// Внешность преступника: сид.
        /// </summary>
        public uint Seed;

        /// <summary>
        /// Характер преступника.
        /// </summary>
        public PersonaTrait Trait;

        /// <summary>
        /// Цель известна с того, что кто-то сказал.
        /// Указываются вид чуждика, а не внешность.
        /// </summary>
        public bool KnownRace;

        /// <summary>
        /// Цель известна с того, что кто-то сказал.
        /// </summary>
        public bool KnownFirstName;

        /// <summary>
        /// Цель известна с того, что кто-то сказал.
        /// </summary>
        public bool KnownLastName;

        /// <summary>
        /// Цель известна с того, что кто-то сказал.
        /// </summary>
        public bool KnownDateOfBirth;

        /// <summary>
        /// Цель известна с того, что кто-то сказал.
        /// </summary>
        public bool KnownFrom;

        /// <summary>
        /// Ranges from 0 to 5, one per known flag; for example, with only KnownRace and KnownFrom
        /// set it returns 2.
        /// </summary>
        public int KnownCount
        {
            get
            {
                var result = 0;

                if (KnownRace) result++;
                if (KnownFirstName) result++;
                if (KnownLastName) result++;
                if (KnownDateOfBirth) result++;
                if (KnownFrom) result++;

                return result;
            }
        }

        public void RandomizeKnown(int count)
        {
            // All flags are cleared first so that earlier state does not add to the result;
            // afterwards KnownCount equals count limited to the range 0 to 5.
            KnownRace = false;
            KnownFirstName = false;
            KnownLastName = false;
            KnownDateOfBirth = false;
            KnownFrom = false;

            // Each setter turns on one flag, and taking the first count setters in the order
            // Randomized yields picks that many distinct flags. For example, count 2 sets exactly
            // two flags. A count above 5 sets all five, and zero or a negative count sets none.
            new Action[]
            {
                () => KnownRace = true,
                () => KnownFirstName = true,
                () => KnownLastName = true,
                () => KnownDateOfBirth = true,
                () => KnownFrom = true,
            }.Randomized().Take(count).ForEach(setter => setter());
        }

        public string ToRichText()
        {
            var text = new RichTextBuilder();

            text.Append(Trait.ToRichText()).AppendLine();

            // Looks for an existing migration visit whose result has this seed, so the names can
            // come from that visit's result. When no universe is available or nothing matches,
            // visit stays null.
            var visit = Deps.Universe.GetOrDefault?.Migration.Visits.FirstOrDefault(
                visit => visit.Result?.Seed == Seed
            );

            if (KnownRace)
            {
                text.AppendLine().Append(L18N.T("gm.violator.news.known.race.1",
                    RichTexts.Link(Race)
                ));
            }

            // The home planet is looked up only when KnownFrom is set; a missing faker or an empty
            // result leaves the line out.
            var fromStoryPlanet = KnownFrom ? Deps.Faker.GetOrDefault?.FromPlanet(
                GameFakerValueKind.ORIGINAL,
                new()
                {
                    Seed = Seed,
                    Race = Race,
                }
            ) : null;

            if (fromStoryPlanet)
            {
                text.AppendLine().Append(L18N.T("gm.violator.news.known.from.1",
                    RichTexts.Bolded(fromStoryPlanet.Title)
                ));
            }

            // First and last names come from separate lookups, each gated by its own flag, so
            // knowing one name never reveals the other. If no visit matched, a result built from
            // Seed and Race is used instead.
            var knownFirstLastName = KnownFirstName ? Deps.Faker.GetOrDefault?.FirstLastName(
                GameFakerValueKind.ORIGINAL,
                visit?.Result ?? new()
                {
                    Seed = Seed,
                    Race = Race,
                }
            ) : null;

            if (knownFirstLastName != null)
            {
                text.AppendLine().Append(L18N.T("gm.violator.news.known.first.name.1",
                    RichTexts.Bolded(knownFirstLastName.Value.First)
                ));
            }

            // The same variable is reused here, so the first-name check above must run before this
            // assignment overwrites it.
            knownFirstLastName = KnownLastName ? Deps.Faker.GetOrDefault?.FirstLastName(
                GameFakerValueKind.ORIGINAL,
                visit?.Result ?? new()
                {
                    Seed = Seed,
                    Race = Race,
                }
            ) : null;

            if (knownFirstLastName != null)
            {
                text.AppendLine().Append(L18N.T("gm.violator.news.known.last.name.1",
                    RichTexts.Bolded(knownFirstLastName.Value.Last)
                ));
            }

            // Unlike the names, the date of birth is always generated from Seed and Race, even
            // when a matching visit was found.
            var dateOfBirth = KnownDateOfBirth ? Deps.Faker.GetOrDefault?.DateOfBirth(
                GameFakerValueKind.ORIGINAL,
                new()
                {
                    Seed = Seed,
                    Race = Race,
                }
            ) : null;

            if (dateOfBirth != null)
            {
                // The date is written in year-month-day order with two-digit month and day.
                text.AppendLine().Append(L18N.T("gm.violator.email.known.dob.1",
                    RichTexts.Bolded(dateOfBirth.Value.ToString("yyyy-MM-dd"))
                ));
            }

            return text.ToString();
        }
    }
}

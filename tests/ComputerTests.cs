/*
 * Drives the in-game computer's programs (mail, encyclopedia and guestbook) with scripted clicks.
 * Each test then searches the text of Player.Program.Look for "Field: value" lines and compares
 * them with model data taken from Deps. The mail test also follows a mail's read and archived
 * flags through opening, closing and deleting.
 */
using System.Linq;
using App;
using App.DataTypes.Trait;
using Common.UX;
using Xunit;

namespace Tests
{
    public class ComputerTests
    {
        [Fact]
        public void TheFirstDaysMailIsReadAndArchivedInTheMailProgram()
        {
            using (new NewGame())
            {
                // Assert.Single requires the new game to start with exactly one mail in the inbox,
                // and returns that mail.
                var mail = Assert.Single(Deps.Universe.Get.Emailbox.Inbox);
                NewGame.Play("wait 1", "click TerminalButton", "wait 1", "click Mail", "wait 1", "click Item [0]");
                Assert.Contains("Content: " + mail.Content, Player.Program.Look());
                // Opening the mail does not mark it read; closing it does.
                Assert.False(mail.Read);
                NewGame.Play("click CloseButton");
                Assert.True(mail.Read);

                // Delete sends a mail of the inbox to the archive, which then lists it.
                NewGame.Play("click InboxButton", "click Item [0]", "click DeleteButton", "wait 1");
                Assert.True(mail.Archived);
                Assert.DoesNotContain("Subject: " + mail.Subject, Player.Program.Look());
                NewGame.Play("click ArchiveButton", "wait 1");
                Assert.Contains("Subject: " + mail.Subject, Player.Program.Look());
            }
        }

        [Fact]
        public void ATraitLinkInAMailOpensTheTraitsEntryInTheEncyclopedia()
        {
            using (new NewGame())
            {
                // "click trait:Friendly" clicks the trait link inside the opened mail's content.
                NewGame.Play("wait 1", "click TerminalButton", "wait 1", "click Mail", "wait 1", "click Item [0]", "click trait:Friendly", "wait 1");
                // Encyclopedia entries for traits are named "Traits." followed by the trait
                // asset's name.
                var entry = Deps.Encyclopedia.Get.GetByName("Traits." + PersonaTrait.ByName("Friendly").name);
                Assert.Contains("Title: " + entry.Title, Player.Program.Look());
                // Its text: the story's assistant, a friendly one, has come at the start.
                Assert.Contains(Common.Types.L18N.T("persona.trait.friendly.desc"), Player.Program.Look());
            }
        }

        [Fact]
        public void TheRacesEntryAndALockedEntryShowTextsNotKeys()
        {
            using (new NewGame())
            {
                NewGame.Play("wait 1", "click TerminalButton", "wait 1", "click Wiki", "wait 1", "click Item [1]", "wait 1");
                Assert.Contains("Title: " + App.DataTypes.AlienRace.ByName("Human").Species.PluralName, Player.Program.Look());
                // No visible label may contain ": enc.", which would mean a raw encyclopedia key
                // was shown.
                Assert.DoesNotContain(": enc.", Player.Program.Look());
                // The race trait section: the species' trait that is always there and hidden, with its description.
                var raceTrait = App.DataTypes.AlienRace.ByName("Human").Species.Nature.Traits.Single(it => it.Always && it.Hidden);
                // The trait section shows the bold title, a line break and then the description.
                Assert.Contains($"<b>{raceTrait.Title}</b>\n{raceTrait.Description}", Player.Program.Look());

                var encyclopedia = Deps.Encyclopedia.Get;
                // FindIndex gives the position of the first entry in the Traits category that is
                // not yet available.
                var locked = System.Array.FindIndex(encyclopedia.GetEntries(encyclopedia.GetCategoryByName("Traits")), it => !encyclopedia.IsAvailable(it));
                // Item [2] opens the Traits category, and the locked entry is then clicked by the
                // index found above.
                NewGame.Play("click Item [2]", "wait 1", $"click Entries/Item [{locked}]", "wait 1");
                Assert.Contains(Common.Types.L18N.T("enc.entry.is.not.available.desc"), Player.Program.Look());
                Assert.DoesNotContain(": enc.", Player.Program.Look());
            }
        }

        [Fact]
        public void VisitorsWithNoBedLeaveReviewsThatTheGuestbookLists()
        {
            using (new NewGame())
            {
                var universe = Deps.Universe.Get;
                NewGame.Play("visit.new Human 3", "wait 1", "click HomeButton", "wait 1", "click Terminal", "wait 1", "click Item [0]", "wait 2");
                // Finish on the computer, coming from home, sleeps to the next day: visitors with no bed review the night.
                var reviews = universe.Rating.Reviews.Where(it => it.ReviewerUid != universe.Protagonist.Visit.Uid).ToArray();
                Assert.NotEmpty(reviews);
                NewGame.Play("click TerminalButton", "wait 1", "click Guestbook", "wait 1");
                var look = Player.Program.Look();
                // Each reviewer line is the race icon as rich text, a space and the reviewer's
                // name.
                Assert.All(reviews, review => Assert.Contains("Reviewer: " + RichTexts.Icon(review.Race.Icon) + " " + review.Reviewer, look));
                Assert.Contains($"Value: {universe.Rating.Value} / {universe.Rating.MaxValue}", look);

                // A review given for a visitor by hand names it as well.
                var visitor = universe.Migration.Visits.First(it => it.IsVisitor);
                // The review is added directly on the rating, with a score of 4 and an empty text.
                universe.Rating.AddReview(visitor, 4, "");
                Assert.Equal(visitor.FullName, universe.Rating.Reviews.Last().Reviewer);
            }
        }
    }
}

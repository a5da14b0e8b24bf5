/*
 * Shows GameInspectResult components one at a time in a modal InspectResultView. On a low-priority
 * render tick, unless a result is already showing, a component is removed from its entity, and hot
 * keys and focus messages are locked. Then, through the dispatcher, the universe is paused, the
 * text is built for checked-document results, and the view is shown. The busy flag, the locks and
 * the pause stay in place until the view's close callback releases them. The universe is unpaused
 * only if this call was the one that paused it.
 */
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Story;
using App.Game.World.Component;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.Unity;
using Common.UX;
using Common.View;
using UnityEngine;

namespace App.Game.World.System
{
	[CreateAssetMenu(fileName = "GameInspectResultSystem", menuName = "GameWorld/System/GameInspectResultSystem")]
	public class GameInspectResultSystem : GameWorldSystem
	{
		/// <summary>
		/// Set when a result is queued and cleared only in the view's close callback. While it is
		/// set, Tick does not iterate, so a second result cannot open over the first.
		/// </summary>
		private bool busy;

		public override GameWorldSystemKind TickKind
		{
			get
			{
				return GameWorldSystemKind.RENDER_LOW_PRIORITY_BACKGROUND;
			}
		}

		protected override void Tick(GameWorld gameWorld)
		{
			if (busy)
			{
				return;
			}
			gameWorld.EachComponent<GameInspectResult>(EachResult);
		}

		private bool EachResult(GameInspectResult component, GameWorldEntity entity)
		{
			// With no InspectResultView registered, nothing is removed, so the component is left
			// for a later tick.
			InspectResultView view = Common.DI.Dependency.GetOrDefault<InspectResultView>(null);
			if (!view)
			{
				return false;
			}
			// The component is taken off the entity before showing, so the same result is not
			// picked up again on the next tick.
			entity.RemoveAndDestroyIfEmpty(component);
			busy = true;
			// Both locks use this system's key, and the close callback releases them with the same
			// key.
			GameController.LockHotKeys("GameInspectResultSystem", null);
			GameWorld.Get().GetSystem<GameFocusMessageSystem>()?.Lock("GameInspectResultSystem");
			// The pause result goes into paused, so Unpause runs only when this call actually
			// paused the universe. A missing universe counts as not paused.
			Dispatcher.InvokeAsync((global::System.Action)delegate
			{
				bool paused = Deps.Universe.GetOrDefault?.Pause(false) ?? false;
				Prepare(component);
				view.Show(component, true, delegate
				{
					busy = false;
					if (paused)
					{
						Deps.Universe.GetOrDefault?.Unpause();
					}
					GameWorld.Get().GetSystem<GameFocusMessageSystem>()?.Unlock("GameInspectResultSystem");
					GameController.UnlockHotKeys("GameInspectResultSystem");
				});
			});
			return false;
		}

		/// <summary>
		/// Only CHECKED_DOCUMENTS results whose Value is a GamePersonaVisit get generated text.
		/// Other results keep the Text and Complete fields they already carry.
		/// </summary>
		private void Prepare(GameInspectResult component)
		{
			if (component.Operation == GameInspectResultOperation.CHECKED_DOCUMENTS)
			{
				GamePersonaVisit visit;
				if ((visit = (component.Value as GamePersonaVisit)) != null)
				{
					PrepareForCheckedDocuments(visit, component);
				}
			}
		}

		/// <summary>
		/// Builds the rich text for a document check: one line per unique field, an error summary,
		/// the accept or reject verdict, whether that verdict matches the documents, and a reward
		/// or penalty section. It always sets Text, but sets CompleteText and CompleteIcon only
		/// when a reward or penalty section is added.
		/// </summary>
		private void PrepareForCheckedDocuments(GamePersonaVisit visit, GameInspectResult result)
		{
			RichTextBuilder richTextBuilder = new RichTextBuilder();
			richTextBuilder.AppendBolded(L18N.T("gm.inspection.result.checked.documents.title").Colored(Color.cyan)).AppendLine().AppendLine();
			foreach (StoryDocumentField field in visit.Documents.AllUniqueFields)
			{
				string fieldName = field.name;
				richTextBuilder.Append("  ").AppendBolded(field.Title).Append(": ");
				// Only documents that carry the field are considered, so a document without that
				// field never marks it invalid or found invalid.
				PersonaDocument[] withValue = visit.Documents.Where((PersonaDocument doc) => doc.HasValue(fieldName)).ToArray();
				PersonaDocument[] foundInvalid = withValue.Where((PersonaDocument doc) => doc.IsFoundInvalid(fieldName)).ToArray();
				PersonaDocument[] invalid = withValue.Where((PersonaDocument doc) => doc.IsInvalid(fieldName)).ToArray();
				// The check mark depends only on actual invalidity. The exclamation note is added
				// separately when any document is marked found invalid for this field.
				richTextBuilder.AppendIcon((invalid.Length == 0) ? "check-mark" : "cross-mark");
				if (foundInvalid.Length != 0)
				{
					richTextBuilder.Append("    ").AppendIcon("exclamation-mark").Append(" ")
						.Append(L18N.T("gm.inspection.result.checked.documents.found.invalid.label").Colored(Colors.LightGray));
				}
				if (invalid.Length != 0)
				{
					string invalidTitles = invalid.Select((PersonaDocument it) => it.Type.Title).JoinToString(", ");
					richTextBuilder.AppendLine().Append("    ").Append(L18N.T("gm.inspection.result.checked.documents.invalid", invalidTitles));
				}
				richTextBuilder.AppendLine();
			}
			int foundInvalidCount = visit.Documents.FoundInvalidCount;
			int invalidCount = visit.Documents.InvalidCount;
			// The summary shows found-invalid and total-invalid counts, and only when at least one
			// invalid value exists.
			if (invalidCount > 0)
			{
				richTextBuilder.AppendLine().Append(L18N.T("gm.inspection.result.checked.documents.found.errors", RichTexts.Bolded(foundInvalidCount), RichTexts.Bolded(invalidCount)));
			}
			bool accepted = visit.Result.State == PersonaResultState.ACCEPTED;
			richTextBuilder.AppendLine().AppendBolded(L18N.T("gm.inspection.result.checked.documents.total")).Append(": ")
				.AppendIcon(accepted ? "check-mark" : "cross-mark")
				.Append(" ")
				.Append(L18N.T(accepted ? "gm.inspection.result.checked.documents.accepted" : "gm.inspection.result.checked.documents.rejected").Colored(accepted ? Color.green : Color.red));
			bool allValid = visit.Documents.IsAllValid();
			List<StoryDocument> notExistsDocuments = visit.Result.FindNotExistsDocuments();
			// The verdict is wrong in two cases. Rejecting a fully valid set with no missing
			// documents is wrong, and accepting with any invalid or missing document is wrong. Any
			// other outcome counts as correct, for example rejecting a visit with one invalid
			// field.
			bool correct = true;
			if (allValid && notExistsDocuments.Count == 0 && !accepted)
			{
				correct = false;
			}
			else if (accepted && (!allValid || notExistsDocuments.Count > 0))
			{
				correct = false;
			}
			richTextBuilder.AppendLine().AppendLine().AppendBolded(L18N.T("gm.inspection.result.checked.documents.details"))
				.Append(": ")
				.AppendIcon(correct ? "check-mark" : "cross-mark")
				.Append(" ")
				.AppendBolded(L18N.T(correct ? "gm.inspection.result.checked.documents.correct" : "gm.inspection.result.checked.documents.incorrect").Colored(correct ? Color.green : Color.red));
			if (!correct)
			{
				// When the verdict is wrong and allValid is true, the case is either a rejected
				// valid set or an acceptance with missing documents. When allValid is false, an
				// invalid set was accepted.
				if (allValid)
				{
					richTextBuilder.AppendLine().AppendColored(L18N.T("gm.inspection.result.checked.documents.incorrect.all.doc.valid"), Colors.LightGray);
				}
				else
				{
					richTextBuilder.AppendLine().AppendColored(L18N.T("gm.inspection.result.checked.documents.incorrect.not.all.doc.valid"), Colors.LightGray);
				}
			}
			GameResources inspectReward = visit.GetInspectReward();
			GameResources inspectPenaltyReward = visit.GetInspectPenaltyReward();
			// A correct verdict with an empty inspect reward, or a wrong one with an empty
			// penalty, adds no section and leaves CompleteText and CompleteIcon unchanged.
			if (correct && inspectReward.IsNotEmpty())
			{
				richTextBuilder.AppendLine().AppendLine().AppendBolded(L18N.T("gm.inspection.result.checked.documents.award").Colored(Color.cyan))
					.Append(": ")
					.Append(RichTexts.Links(inspectReward, "  "));
				GameResources scanReward = visit.Documents.CalculateReward(visit);
				if (scanReward.IsNotEmpty())
				{
					richTextBuilder.AppendLine().Append("  ").Append(L18N.T("gm.inspection.result.checked.documents.award.for.scanning"))
						.Append(": ")
						.Append(RichTexts.Links(scanReward, "  ", true));
				}
				// The button text uses GetInspectReward(withDocuments: true), not the
				// inspectReward shown in the text above.
				result.CompleteText = L18N.T("gm.inspection.result.checked.documents.award.button") + "  " + visit.GetInspectReward(withDocuments: true).ToRichText();
				result.CompleteIcon = "coin-stack";
			}
			else if (!correct && inspectPenaltyReward.IsNotEmpty())
			{
				// The penalty is displayed inverted, both in the text and on the button.
				richTextBuilder.AppendLine().AppendLine().AppendIcon("lightning-strike-sign")
					.Append(" ")
					.AppendBolded(L18N.T("gm.inspection.result.checked.documents.penalty").Colored(Color.yellow))
					.Append(": ")
					.AppendLine()
					.Append("  ")
					.Append(RichTexts.Links(inspectPenaltyReward.Inverted(), "  "));
				result.CompleteText = L18N.T("gm.inspection.result.checked.documents.penalty.button") + "  " + inspectPenaltyReward.Inverted().ToRichText();
				result.CompleteIcon = "lightning-strike-sign";
			}
			result.Text = richTextBuilder.ToString();
		}
	}
}

/*
 * Sends a configured radio signal on behalf of a visit and localizes its texts through L18N.Expr.
 * The visit is chosen in this order: a named Character overrides a visit passed as context. With
 * neither, a Race creates and accepts a temporary visit, which is sent out when the call
 * disconnects. With no visit and no Race, nothing is sent.
 */
using System.Linq;
using App.DataTypes;
using App.DataTypes.Story;
using App.Game.Radio;
using Common;
using Common.DI;
using Common.Types;
using UnityEngine;

namespace App.Game.Act
{
	public class GameActionRadioSignal : IGameAction
	{
		public string Code;
		public GameRadioSignalPriority Priority;
		public string IncomeName;
		public AlienRace Race;
		public StoryCharacter Character;
		public int AdditionalCallTryCount;
		public string NoPhotoText;
		public string[] Messages;
		public string[] ReCallMessages;
		public bool AutoAnswer;
		public bool AutoFastAnswer;
		public bool SendMailRecord;
		public GameRadioSignalScriptOption[] Options;
		public GameAction IgnoreAction;
		public GameAction AnswerAction;

		public void DoAction(object context = null)
		{
			if (!Deps.Universe.Exists)
			{
				return;
			}

			GamePersonaVisit visit = null;
			if (context is GamePersonaVisit contextVisit)
			{
				visit = contextVisit;
			}

			if (Character != null)
			{
				// Replaces any context visit, so a set Character always wins.
				visit = Deps.Universe.Get.GetOrCreateCharacterVisit(Character, null);
			}

			// Captured by the OnDisconnected callback. Only visits created here are sent out.
			var temporaryVisit = false;
			if (visit == null)
			{
				if (Race != null)
				{
					temporaryVisit = true;
					// Created before the radio check, so it exists even if no radio is present.
					visit = Deps.Universe.Get.Migration.NewVisitAndAccept(Race);
				}
				else
				{
					return;
				}
			}

			Deps.Radio.OnExists((DependencyExistsHandle<GameRadio>)(instance =>
			{
				instance.SendSignal(new GameRadioSignal
				{
					Code = Code,
					Priority = Priority,
					Visit = visit,
					OnDisconnected = () =>
					{
						if (temporaryVisit)
						{
							visit.ToOut();
						}
					},
					AutoAnswer = AutoAnswer,
					AutoFastAnswer = AutoFastAnswer,
					SendMailRecord = SendMailRecord,
					NoPhotoText = L18N.Expr(NoPhotoText),
					IncomeName = L18N.Expr(IncomeName),
					AdditionalCallTryCount = AdditionalCallTryCount,
					Script = new GameRadioSignalScript
					{
						Messages = Messages?.Select(L18N.Expr).ToArray(),
						ReCallMessages = ReCallMessages?.Select(L18N.Expr).ToArray(),
						Options = Options
					},
					IgnoreAction = IgnoreAction,
					AnswerAction = AnswerAction
				});
			}));
		}
	}
}

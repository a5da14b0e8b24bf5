/*
 * Decides when the next storyteller incident is presented and through which channel: a hidden run,
 * the TV news screen, a storyteller message, a notification or a radio call. Update calls
 * TryShowNextIncident every frame while the game runs unpaused on a screen that allows incidents.
 * That method first closes out the incident held in busyIncident. Then, if busy is not set, it
 * takes the next new incident and dispatches on its ShowType. Radio calls release busy from their
 * OnDone callbacks, and incidents take and release the "incident" save lock.
 */
using System;
using System.Linq;
using App.DB.Support;
using App.Game.Incident;
using App.Systems;
using App.View.Emailbox;
using Common;
using Common.DI;
using DataTypes.Story;
using App.Game.Notification;
using App.Game.Radio;
using App.Game.World;
using App.Game.World.Component;
using App.Game.World.System;
using Common.Types;
using UnityEngine;

namespace App.Game
{
    public class GameIncidentController: MonoBehaviour
    {
        [SerializeField] private StorytellerMessageView storytellerMessageView;

        /// <summary>
        /// True while an incident is still being shown; while it is set, TryShowNextIncident
        /// returns false without taking a new incident.
        /// </summary>
        private bool busy = false;

		/// <summary>
		/// The incident whose end conditions are checked at the start of each TryShowNextIncident
		/// call; null when none is pending.
		/// </summary>
		private GameIncident busyIncident = null;
        
		private void Awake()
		{
			// Подключение сообщений рассказчика
			if (storytellerMessageView)
			{
				Deps.World.OnExists(instance =>
				{
					instance.GetSystem<GameStorytellerMessageSystem>().View = storytellerMessageView;
				});
				storytellerMessageView.gameObject.SetActive(false);
			}		
		}

        void Start()
        {
			// Подключение сообщений рассказчика
			Deps.World.OnExists(instance =>
			{
                instance.GetSystem<GameStorytellerMessageSystem>().View = storytellerMessageView;
			});

			GameUniverse.Triggers.On("Tick", Tick);
			GameUniverse.Triggers.On("NewDay", NewDay);

        }

        void LateUpdate() {
			// The view is assigned again every frame, as well as in Awake and Start, so a world
			// that only appears later still receives it.
			Deps.World.OnExists(instance =>
			{
				instance.GetSystem<GameStorytellerMessageSystem>().View = storytellerMessageView;
			});

        }

        void Show() {
            TryShowNextIncident();
        }

        void OnDestroy()
        {
            GameUniverse.Triggers.Off("Tick", Tick);
            GameUniverse.Triggers.Off("NewDay", NewDay);
        }

        private void NewDay() {

        }

		private void Tick() {
			Deps.Universe.OnExists(instance => {
                var now = instance.Now;

            });
		}

		void Update() {


            // The 0.01 threshold treats a near-zero time scale as paused, so no incidents are
            // pushed while the game is frozen.
            if (Time.timeScale > 0.01f && Deps.Universe.Exists && Deps.Universe.Get.IsLaunched
                                       && !Deps.Universe.Get.IsPaused) {

                if (Navigator.Exists) {
                    var screen = Navigator.Current.CurrentScreen.Name;
                    // Incidents wait while any of these screens is open, including the tv screen
                    // that TV_NEWS incidents navigate to.
                    if (screen == "sleep" 
                        || screen == "control_point" 
                        || screen == "game_over_fired"
                        || screen == "tv"
                    ) return; //< no show incident
                }

                Show();
            }
        }

        GameRadioSignal ConvertIncidentToSignal(GameIncident incident) {

            // Reuses the visit already tied to the initiator's character when the universe has
            // one. Otherwise the code below creates a new visit for the initiator so the call has
            // a visit to attach to.
            GamePersonaVisit visit = null;

            if (incident.Initiator != null && incident.Initiator.Character)
            {
                Deps.Universe.OnExists(instance =>
                {
                    instance.Migration.TryGetVisitByCharacter(incident.Initiator.Character, out visit);
                });
            }

            if (visit == null)
            {
                if (incident.Initiator != null)
                {
                    StoryVisitQueueItem visitQueueItem = incident.Initiator.Character ?
                        new StoryVisitQueueItem(incident.Initiator.Character) :
                        new StoryVisitQueueItem(incident.Initiator.Race);

                    // Only the first visit produced for this queue item is started. With no
                    // initiator, visit stays null.
                    visit = Deps.Universe.Get.Migration.NewVisits(visitQueueItem).First();

                    Deps.Universe.Get.Migration.StartVisitInUniverse(visit, null, false);
                }
            }
            
            
            // Each news line is localized with L18N.Expr before the incident's variables are
            // substituted; a null NewsText leaves messages null.
            var messages = incident.NewsText?
                .Select(L18N.Expr)
                .Select(incident.ReplaceVars)
                .ToArray();

            var options = incident.Answers?
                .Select(answer => {
                    GameRadioSignalScript script = null;
                    if (!string.IsNullOrWhiteSpace(answer.ResultText)) {
                        script = new GameRadioSignalScript() {
                            Messages = new [] { answer.ResultText },
                        };
                    }
                    return new GameRadioSignalScriptOption() {
                        Text = L18N.Expr(answer.Title),
                        Script = script,
                        CustomAction = context => {
                            GameStoryteller.Get().ChooseIncidentAnswer(incident, answer);
                            // An answer with a result text goes on to it, and the text's last
                            // button ends the call.
                            if (script == null) context.Disconnect();
                        }
                    };
                })
                .ToArray();

            // IsActual keeps the call relevant only while the incident has no Context or its
            // Context still holds.
            var signal = new GameRadioSignal {
                Visit        = visit,
                IncomeName   = incident.Initiator?.IncomingName,
                Script       = new GameRadioSignalScript() {
                    Messages = messages,
                    ReCallMessages = new [] {L18N.T("gm.radio.why.you.not.answer.msg")},
                    Options = options,
                },
                AutoAnswer   = true,
                IsActual     = () => incident.Context == null || incident.Context.IsTrue(),
                OnDone       = context => {
                    // A call that ends with the incident still NEW had no answer chosen, so the
                    // incident is begun anyway, and busy is then released for the next incident.
                    if (incident.State == GameIncidentState.NEW) { //< Incident skip or not reply
                        GameStoryteller.Get().BeginIncident(incident);
                    }
                    busy = false;
                }
            };
            return signal;
        }

        /// <summary>
        /// Clears both busy and busyIncident and releases the "incident" save lock before trying
        /// again, which forces a fresh pick even if an incident was held. The radio OnDone handler
        /// below uses it to move on after a call.
        /// </summary>
        public bool TryPushNextIncident() {
			busy = false;
			busyIncident = null;
            Deps.SaveManager.OnExists(manager => {
                manager.Unlock("incident");
            });
            return TryShowNextIncident();
        }

		private bool TryShowNextIncident() {
			var storyteller = GameStoryteller.Get();

			// конец инцедента по условию окончания
			if (busyIncident?.EndContext != null && busyIncident.EndContext.IsTrue())
            {
				// An incident whose EndContext has become true is ended first, whatever its show
				// type. The state is then cleared so the next incident can be taken in this same
				// call.
				storyteller.EndIncident(busyIncident);
				
				// энивей прокая следующий - чтобы не ждать до апдейта
				busyIncident = null;
				busy = false;
			}

			// Скрытый инцидент кончается, если для него не задан EndContext
			if (busyIncident != null && busyIncident.ShowType == GameIncidentShowType.HIDDEN && busyIncident.EndContext == null) 
			{
			   // A hidden incident without an EndContext stays busy as long as its Impl reports
			   // busy, and with no Impl it counts as finished. busyIncident stays set, but once
			   // busy is false a new incident replaces it below.
			   busy = busyIncident.Impl?.IsBusy() ?? false;
			   if (!busy && busyIncident.EndAfterShow)
			   {
			   	storyteller.EndIncident(busyIncident);
			   }
			}
			
			// конец в телевизоре
			if (busyIncident != null && busyIncident.ShowType == GameIncidentShowType.TV_NEWS && !Navigator.Current.IsBusy) {
				// A TV news incident counts as finished once navigation has settled and the tv
				// screen is no longer current.
				if (Navigator.Current.CurrentScreen?.Name != "tv") {
					if (busyIncident.EndAfterShow) {
						storyteller.EndIncident(busyIncident);
					}
					busy = false;
					busyIncident = null;
				}
			}
			
			// конец радио сигнала может произойти только в ConvertIncidentToSignal(OnDone) или продолжения обрабатываться рассказчиком
			
            // Свободен ли игровой момент для показа сообщения?
            if (busy) return false;
            // busyIncident is assigned before the null check, so an empty queue leaves it null.
            var incident = busyIncident = storyteller.NextNewIncident();
			if (incident == null)
            {
                Deps.SaveManager.OnExists(manager => {
                    manager.Unlock("incident");
                });
                return false;
            }
            
            // TrySave attempts a save before taking the lock, while LockSave only takes the lock.
            void TrySave() => Deps.SaveManager.OnExists(manager => {
                manager.TryToSave();
                manager.Lock("incident");
            });

            void LockSave() => Deps.SaveManager.OnExists(manager => {
                manager.Lock("incident");
            });
			
			// busy is set by default; each case below keeps it, replaces it, or clears it for
			// incidents that finish within this call.
			busy = true; 
			switch (incident.ShowType) 
			{
				case GameIncidentShowType.HIDDEN:
					LockSave();
					storyteller.BeginIncident(incident);
					break;
				case GameIncidentShowType.TV_NEWS:
					TrySave();
					// busy follows the result of navigating to the tv screen, and the TV_NEWS
					// check above releases it once that screen is left.
					busy = Navigator.Current.Navigate("tv");
					break;
				case GameIncidentShowType.STORYTELLER_MESSAGE:
					TrySave();
					storyteller.BeginIncident(incident);
					// A storyteller message does not hold the controller: the incident is begun,
					// shown as a world entity and ended within this call.
					busy = false;
					busyIncident = null;
					GameWorld.Get().CreateEntity(
						new GameStorytellerMessage{
							Text = L18N.ExprOrT(incident.Title),
					        Image = incident.Image,
						}
					);
					storyteller.EndIncident(incident);
					break;
				case GameIncidentShowType.NOTIFICATION:
					LockSave();
					GM.Notify(new GameNotification {
						Message = incident.Title,
						LinkType = "incident",
						LinkUid = incident.Uid
					});
					storyteller.BeginIncident(incident);
					// A notification also frees the controller at once, but it is ended here only
					// when EndAfterShow is set.
					busy = false;
					busyIncident = null;
					if (incident.EndAfterShow) {
						storyteller.EndIncident(incident);
					}
					break;
				case GameIncidentShowType.RADIO_SIGNAL:
                    TrySave();
					// busy stays true until the call finishes. The OnDone from
					// ConvertIncidentToSignal clears it, and this added handler ends the incident
					// if required, pushes the next one and saves.
					Deps.Radio.OnExists(instance => {
                        var signal = ConvertIncidentToSignal(incident);
                        signal.OnDone += context => {
                            if (incident.EndAfterShow) {
                                storyteller.EndIncident(incident);
                            }
                            // Проверяем и сохраняемся
                            TryPushNextIncident();
                            Deps.SaveManager.OnExists(manager => {
                                manager.TryToSave();
                            });
                        };
                        instance.SendSignal(signal);
					});
				    break;
				default:
					throw new ArgumentOutOfRangeException();
            }
			return true;
		}
	}
}

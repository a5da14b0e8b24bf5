/*
 * Shows the game time and date on two optional texts, refreshed by the Date trigger while enabled
 * and once at Start if the universe is already launched, while a half-second repeating cycle
 * blinks the colon.
 */
using App.Game;
using Common;
using Common.DI;
using TMPro;
using UnityEngine;

namespace App.BehaviourX.Table {
	public class TableClock : MonoBehaviour {
		
		[SerializeField]
		TextMeshProUGUI uiTimeText;
		
		[SerializeField]
		TextMeshProUGUI uiDateText;

		private Inject<GameUniverse> universe;


		private void Start() {
			this.InvokeRepeating(nameof(Cycle), 0.5f, 0.5f);

			if (universe.Get.IsLaunched) {
				WhenChangeDate(trigger: "", argument: universe.Get.Now);
			}
		}

		private void Cycle() {
			if (this.uiTimeText) {
				var text = this.uiTimeText.text;
				// Wrapping each colon in a black color tag and unwrapping it again makes it blink,
				// so 12:30 becomes 12<color=black>:</color>30 and back.
				if (!text.Contains("<color=black>:</color>")) {
					this.uiTimeText.text = text.Replace(":", "<color=black>:</color>");
				} else {
					this.uiTimeText.text = text.Replace("<color=black>:</color>", ":");
				}
			}
		}

		private void OnEnable() {
			GameUniverse.Triggers.On("Date", WhenChangeDate);
		}

		private void OnDisable() {
			GameUniverse.Triggers.Off("Date", WhenChangeDate);
		}

		private void WhenChangeDate(string trigger, object argument) {
			GameDate date;
			// Arguments that are not a GameDate are ignored.
			if (argument is GameDate gameDate) {
				date = gameDate;
			} else {
				return;
			}
			
			if (this.uiTimeText) {
				this.uiTimeText.text = date.ToString("HH:mm");
			}

			if (this.uiDateText) {
				this.uiDateText.text = date.ToString("yyyy-MM-dd");
			}
		}
	}
}

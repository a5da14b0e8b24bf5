/*
 * Shows important unread emails from the universe inbox one after another and pauses game time
 * while one is open. The controller binds itself into the scene scope on Awake and subscribes to
 * the universe Tick trigger, removing that subscription on destroy. Each tick, optionally limited
 * to listed screens, looks for the next email. Closing an email marks it read and chains to the
 * next one. When none remain, the view is cleared and the saved time scale is restored.
 */
using System;
using System.Linq;
using App.Systems;
using App.View.Emailbox;
using Common;
using Common.DI;
using UnityEngine;

namespace App.Game.EmailBox {
public class GameEmailController : MonoBehaviour {
	[SerializeField] private EmailView? emailView;
	[SerializeField] private string[]?  onlyScreens;

	private void Awake() {
		if (!Scope.Scene.IsBinded<GameEmailController>()) {
			Scope.Scene.Bind<GameEmailController>().FromInstance(this);
		}

		GameUniverse.Triggers.On("Tick", Tick);

		if (this.emailView) {
			this.emailView.Email = null;
			this.emailView.gameObject.SetActive(false);
		}
	}

	private void OnDestroy() {
		GameUniverse.Triggers.Off("Tick", Tick);
	}

	private void Tick() {
		if (!this.emailView) return;

		if (this.onlyScreens is {Length: > 0} && Navigator.Exists) {
			if (Navigator.Current.IsBusy) return;
			NavigatorScreen screen = Navigator.Current.CurrentScreen;
			if (!this.onlyScreens.Contains(screen.Name)) return;
		}


		this.ExtractNextEmail();
	}

	/// <summary>
	/// Time scale captured before pausing. It is only restored when above 0.01, so a scale at or
	/// near zero leaves the universe paused.
	/// </summary>
	private float universeTimeScale = 1f;

	public void ShowEmail(GameEmail email, Action? onClose = null) {
		Deps.Universe.OnExists(
			universe => {
				this.universeTimeScale = universe.TimeScale;
				universe.Pause(false);
				this.emailView!.Email   = email;
				this.emailView.OnClose = () => {
					email.MarkAsRead();
					if (onClose != null) {
						onClose();
						return;
					}

					this.emailView.Email = null;
					if (this.universeTimeScale > 0.01f) {
						universe.Unpause();
						universe.TimeScale = this.universeTimeScale;
					}
				};
			}
		);
	}

	private bool ExtractNextEmail() => Deps.Universe.Apply(
		universe => {
			var email = universe.Emailbox.Inbox.FirstOrDefault(it => it.Important && !it.Read);
			if (email != null) {
				this.ShowEmail(email, () => {
						if (!this.ExtractNextEmail()) {
							this.emailView!.Email = null;
							if (this.universeTimeScale > 0.01f) {
								universe.Unpause();
								universe.TimeScale = this.universeTimeScale;
							}
						}
					}
				);
				return true;
			}

			this.emailView!.Email = null;
			return false;
		}, false
	);
}
}

/*
 * Drives the sliding elevator control panel on the table and links its buttons and gamepad
 * triggers to the accept and reject flows of the current visit. Start wires the button listeners:
 * holding the up button runs the branch that calls TryStartReject and moves the elevator in
 * direction 1, while the down button runs the TryStartAccept branch with direction -1. Releasing
 * either button early stops the elevator and the console progress. Update maps the analog triggers
 * onto those buttons while the universe is in checking mode, and Toggle slides the panel between
 * its start position and the open target.
 */
using App.BehaviourX.Table;
using App.Game;
using Common;
using Common.Audio;
using Common.DI;
using Common.Input;
using Common.Types;
using Common.Unity.Ext;
using DG.Tweening;
using UnityEngine;
using Deps = App.Deps;
using App.Systems;


namespace App.View.Table {
	public class TableElevatorControllerView : MonoBehaviour {
		[SerializeField] TableButton upButton;
		[SerializeField] TableButton downButton;
		[SerializeField] TableButton callButton;
		[SerializeField] TableButton toggleButton;
		[SerializeField] Transform openTarget;

		[SerializeField] SFX buttonDownSFX;
		[SerializeField] SFX buttonUpSFX;

		// "TableElevatorControllerView" 객체에 대한 싱글톤 접근 참조
		public static TableElevatorControllerView Current => Common.DI.Dependency.Get<TableElevatorControllerView>();
		Inject<GameUniverse> universe;
		bool opened;
		Vector3 initialPosition;
		Tweener openTweener;
		public bool IsOpened => opened;
		/// <summary>
		/// Remember last frame's trigger state, so that a held trigger selects its button once and
		/// unselects it once on release.
		/// </summary>
		bool triggerRightDown = false, triggerLeftDown = false;
		Inject<GameInCabinController> cabinController;

		void Update()
		{
			if (universe && universe.Get.Mode == GameUniverseMode.CHECKING) {
				var triggerRight = UniInput.IsAnalogTriggerRightPress();
				var triggerLeft = UniInput.IsAnalogTriggerLeftPress();
				// The transitions form one else-if chain, so at most one trigger press or release
				// is handled per frame; pressing a trigger also opens the panel if it is closed.
				if (triggerRight && !triggerRightDown) {
					triggerRightDown = true;
					if (!opened) {
						Toggle();
					}
					downButton.Selected = true;
				}
				else if (!triggerRight && triggerRightDown) {
					triggerRightDown = false;
					downButton.Selected = false;
				}
				else if (triggerLeft && !triggerLeftDown) {
					triggerLeftDown = true;
					if (!opened) {
						Toggle();
					}
					upButton.Selected = true;
				}
				else if (!triggerLeft && triggerLeftDown) {
					triggerLeftDown = false;
					upButton.Selected = false;
				}
				if (UniInput.IsTriggerRightDown() ||  UniInput.IsTabDown()) {
					TableButton.Toggle("checker");
				}
			}
		}

		void Start()
		{
			initialPosition = transform.position;
			var tableConsoleView = TableConsoleView.Current;
			if (callButton) {
				// These buttons toggle the panel when released rather than when pressed.
				callButton.OnUnselect.AddListener(Toggle);
			}
			if (toggleButton) {
				toggleButton.OnUnselect.AddListener(Toggle);
			}
			if (upButton) {
				// Locals captured by both listeners: rejected marks that the flow finished, and
				// autoUnselect marks that the flow itself released the button, so neither case is
				// treated as the player letting go early.
				bool rejected = false, autoUnselect = false;
				void AcceptProcess()
				{
					autoUnselect = false;
					if (cabinController.Get.AvailableRejectAccept && cabinController.Get.TryStartReject()) {
						rejected = false;
						tableConsoleView.CommandWithProgress("reject");
						TableButton.Unselect("checker");
						var visit = cabinController.Get.CurrentVisit;
						visit.SayPhrase("Checking.Rejected");
						visit.Result.Controller.SwitchToDiscontent();
						Deps.Protagonist.Get.Speech.Say(L18N.T_RandomOfSerial("gm.phrase.checking.on.reject.started", 1));
						// The first callback locks both buttons and releases this one
						// automatically before the visit's documents are moved and transferred;
						// the second records completion and rejects the persona.
						CabinElevatorView.Current.SetDirection(1, (result) =>
						{
							TableButton.Lock("reject");
							TableButton.Lock("accept");
							autoUnselect = true;
							TableButton.Unselect("reject");
							cabinController.Get.MoveAllDocumentsToTransfer(visit, () => { cabinController.Get.TransferAllDocuments(visit); });
						}, (result) =>
						{
							rejected = true;
							tableConsoleView.WriteLn();
							tableConsoleView.WriteLn($" {L18N.T("done")}.", Color.cyan);
							cabinController.Get.RejectPersona(visit, true);
							if (UniInput.CursorByJoystick && opened) {
								Toggle();
							}
						});
					}
				}
				upButton.OnSelect.AddListener(() => {
					if (buttonDownSFX) {
						buttonDownSFX.PlayOnce();
					}
					// When the other button's flow is still selected, it is released first and
					// this flow waits until the elevator reaches the middle.
					if (TableButton.IsSelected("accept")) {
						TableButton.Unselect("accept");
						CabinElevatorView.Current.SetOnMiddle(AcceptProcess);
					}
					else {
						AcceptProcess();
					}
				});
				upButton.OnUnselect.AddListener(() => {
					// Letting go before completion counts as cancelling: direction 0 stops the
					// elevator and the console progress stops.
					if (!rejected && !autoUnselect) {
						CabinElevatorView.Current.SetDirection(0, null, null);
						tableConsoleView.StopProgress();
					}
					if (buttonUpSFX) {
						buttonUpSFX.PlayOnce();
					}
				});
			}
			if (downButton) {
				bool accepted = false, autoUnselect = false;
				void RejectProcess()
				{
					autoUnselect = false;
					if (cabinController.Get.AvailableRejectAccept && cabinController.Get.TryStartAccept()) {
						accepted = false;
						tableConsoleView.CommandWithProgress("accept");
						TableButton.Unselect("checker");
						var visit = cabinController.Get.CurrentVisit;
						visit.SayPhrase("Checking.Accepted");
						visit.Controller.SwitchToJoy();
						Deps.Protagonist.Get.Speech.Say(L18N.T_RandomOfSerial("gm.phrase.checking.on.accept.started", 1));
						// Mirrors the up button flow with direction -1; its second callback
						// restarts the console progress and closes the panel only after
						// AcceptPersona reports it is done.
						CabinElevatorView.Current.SetDirection(-1, (result) =>
						{
							TableButton.Lock("reject");
							TableButton.Lock("accept");
							autoUnselect = true;
							TableButton.Unselect("accept");
							cabinController.Get.MoveAllDocumentsToTransfer(visit, () => { cabinController.Get.TransferAllDocuments(visit); });
						}, (result) =>
						{
							accepted = true;
							tableConsoleView.StopProgress();
							tableConsoleView.WriteLn();
							tableConsoleView.WriteLn($"checking ...");
							tableConsoleView.StartProgress(".", 0.3f, Color.yellow);
							cabinController.Get.AcceptPersona(visit, true, () => {
								if (UniInput.CursorByJoystick && opened) {
									Toggle();
								}
							});
						});
					}
				}
				downButton.OnSelect.AddListener(() => {
					if (buttonDownSFX) {
						buttonDownSFX.PlayOnce();
					}
					if (TableButton.IsSelected("reject")) {
						TableButton.Unselect("reject");
						CabinElevatorView.Current.SetOnMiddle(RejectProcess);
					}
					else {
						RejectProcess();
					}
				});
				downButton.OnUnselect.AddListener(() => {
					// Same cancel rule as the up button, driven by this button's own captured
					// flags.
					if (!accepted && !autoUnselect) {
						TableConsoleView.Current.StopProgress();
						CabinElevatorView.Current.SetDirection(0, null, null);
					}
					if (buttonUpSFX) {
						buttonUpSFX.PlayOnce();
					}
				});
			}
		}

		public void Toggle()
		{
			// Killing the running tween lets a quick second toggle reverse from wherever the panel
			// is, and since the kill does not complete it, its events are skipped.
			openTweener?.Kill();
			opened = !opened;
			Vector3 targetPosition = initialPosition;
			if (opened) {
				// Only X and Y follow the open target; Z stays at the start position's depth.
				targetPosition = initialPosition.WithXY(openTarget.position);
			}
			// Events fire only after the 0.5 s move ends and report the state the panel has just
			// reached.
			openTweener = transform.DOMove(targetPosition, 0.5f).SetEase(Ease.OutBounce).OnComplete(() => {
				GM.Trigger("ElevatorController-Trigger");
				if (opened) {
					GM.Trigger("ElevatorController-Open");
				}
				else {
					GM.Trigger("ElevatorController-Close");
				}
			});
		}
	}
}

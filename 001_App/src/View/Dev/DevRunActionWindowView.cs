/*
 * A developer window that runs incidents, game contexts and game actions chosen or typed by the
 * user. While the window is shown, camera zoom and movement input are locked, and they are
 * unlocked when it hides. Start fills the dropdown with incident spawner names. RunIncident
 * resolves the selected name back to a spawner and spawns it, asking for confirmation when the
 * storyteller rejects it. RunAsContext and Run parse the input field's JSON, and any exception
 * from parsing or running becomes a failure notice.
 */
using System;
using System.Linq;
using App.DataTypes.Incident;
using App.Game.Act;
using App.View.UX;
using Common;
using Common.DI;
using Common.Types;
using Common.Unity;
using Common.Unity.Attributes;
using Common.UX;
using Common.View;
using TMPro;
using UnityEngine;

namespace App.View.Dev {

  [UseInjectionOnlyInEditor]
  public class DevRunActionWindowView : AbstractComponent {

    [SerializeField, Autowired(AutowiredType.Self)]
    WindowContentTemplate template;

    [SerializeField, Member("JSON")]
    TMP_InputField uiJson;
    [SerializeField, Member("Incidents")]
    TMP_Dropdown uiDropdown;

    // ReSharper disable once UnusedMember.Local
    void Start() {
      // Each camera service is optional, so TryGet simply skips it when it is not registered.
      if (Dependency.TryGet(out CameraZoom cameraZoom)) {
        cameraZoom.LockInput();
      }
      if (Dependency.TryGet(out CameraMovement cameraMovement)) {
        cameraMovement.LockInput();
      }

      var view = template.WindowView;
      view.OnShow += () => {
        if (Dependency.TryGet(out CameraZoom cameraZoom)) {
          cameraZoom.LockInput();
        }
        if (Dependency.TryGet(out CameraMovement cameraMovement)) {
          cameraMovement.LockInput();
        }
      };
      // This pairs with OnShow: each hide releases the input locks that showing took.
      view.OnHide += o => {
        if (Dependency.TryGet(out CameraZoom cameraZoom)) {
          cameraZoom.UnlockInput();
        }

        if (Dependency.TryGet(out CameraMovement cameraMovement)) {
          cameraMovement.UnlockInput();
        }
      };

      // The options are spawner names sorted alphabetically. RunIncident later reads the selected
      // option's text back as the lookup key.
      if (uiDropdown) {
        uiDropdown.options = Deps.ContentStore.Get
          .FindAll<IncidentSpawnerSpec>()
          .OrderBy(it => it.name)
          .Select(it => new TMP_Dropdown.OptionData(it.name))
          .ToList();
      }
    }

    [OnAction("RunIncident")]
    public void RunIncident() {
      // The lookup works only while option texts match the spawner names listed in Start.
      var spawnerName = uiDropdown.options[uiDropdown.value].text;
      var spawner = Deps.ContentStore.Apply(it => it.Find<IncidentSpawnerSpec>(spawnerName));
      if (spawner == null) {
        GameWindows.ShowFailedAction($"Cannot find spawner by name = {spawnerName}");
        return;
      }
      var storyteller = App.Game.Incident.GameStoryteller.Get();

      // The direct path and the confirmation callback share this. It spawns without checking
      // CanSpawnIncident again, so the confirmed path acts as a forced spawn. It hides the window
      // only on success, so a failed spawn leaves the window open.
      void OnSpawn() {
        var incident = storyteller.SpawnIncident(spawner);

        if (incident == null) {
          GameWindows.ShowFailedAction("Failed to run an incident");
          return;
        }
        
        FocusMessage.Create()
          .WithText($"Incident {incident.Title.ExprOrT()} was launched")
          .AutoDone()
          .Show();
        
        template.WindowView.Hide();
      }

      // OnSpawn is the only callback given to Confirm.
      if (storyteller.CanSpawnIncident(spawner)) {
        OnSpawn();
      } else {
        Common.View.Windows.Confirm(
          "Incident cannot be spawned Do you want to force spawn it?", 
          "confirm.title",
          null,
          OnSpawn,
          null,
          null
          );
      }
    }
    
    [OnAction("RunAsContext")]
    public void RunAsContext() {
      // The second delegate turns an exception from parsing or evaluating into a failure message
      // showing the exception text.
      Execution.RunSafe(() => {
          var gameContext = Deps.ContentStore.Get.ReadJson<App.Game.Context.GameContext>(uiJson.text);
          gameContext.IsTrue();
          // The context is evaluated again here and shown in bold as TRUE or FALSE.
          Common.View.Windows.CreateMessage($"Context is {RichTexts.Bolded(gameContext.IsTrue() ? "TRUE" : "FALSE")}")
            .ShowModal();

      }, exception => GameWindows.ShowFailedAction(exception.Message));
    }
    
    [OnAction("Run")]
    public void Run() {
      Execution.RunSafe(()=> {
        var gameAction = Deps.ContentStore.Get.ReadJson<GameAction>(uiJson.text);
        gameAction.DoAction();
        // This is reached only if parsing and DoAction both return without throwing.
        GameWindows.ShowSuccessAction("Action has been executed successfully");
          
      }, exception=> GameWindows.ShowFailedAction(exception.Message));
    }

  }

}

/*
 * Fills a window once, in Awake, with the From, Subject, Content, creation time and message of the
 * email passed as the window template's context. The fields are set only at that moment, so later
 * changes to the email are not shown.
 */
using App.Game;
using Common.DI;
using Common.Unity;
using Common.Unity.Attributes;
using Common.View;
using TMPro;
using UnityEngine;
using App.View.Content;
using Common.Types;

namespace App.View.Emailbox {

  [UseInjectionOnlyInEditor]
  public class EmailWindowView : AbstractComponent {

    [SerializeField, Autowired(AutowiredType.Self)]
    WindowContentTemplate template;

    [SerializeField, Member("From")]
    TMP_Text uiFrom;
    [SerializeField, Member("Subject")]
    TMP_Text uiSubject;
    [SerializeField, Member("Content")]
    TMP_Text uiContent;
    [SerializeField, Member("CreatedAt")]
    TMP_Text uiCreatedAt;

    [SerializeField, Member("Message")]
    GameContentView uiMessage;

    readonly Inject<GameUniverse> universe;

    protected override void Awake() {
      base.Awake();
      // Any context that is not a GameEmail, including null, leaves every field untouched.
      if (!(template.Context is GameEmail email)) {
        return;
      }
      uiFrom.text = email.From;
      uiSubject.text = email.Subject.ExprOrT();
      uiContent.text = email.Content.ExprOrT();
      uiCreatedAt.text = email.CreatedAt.ToStringWithTime();
      uiMessage.Content = email.Message;
    }

  }

}

/*
 * A plain set of public fields, with no behaviour, describing one radio signal during flight:
 * display and interaction flags, who the pilot is, how the call is prioritised and answered, the
 * lines for each call outcome, and attached actions.
 */
using App.DataTypes;
using App.DataTypes.Story;
using App.Game.Act;
using App.Game.Radio;

namespace App.Game.Flight {
  public class GameFlightRadioSignal {
    public bool Hidden;
    public bool RejectDisabled;
    public bool FlightInfoDisabled;
    public bool OnLanding;

    public AlienRace PilotRace;
    public StoryCharacter PilotCharacter;
    public bool PilotOnStation;
    public string PilotVisitUid;
    public int AdditionalCallTryCount;

    public GameRadioSignalPriority Priority;
    public bool AutoAnswer;
    public bool AutoFastAnswer;
    public bool SendMailRecord;

    /// <summary>
    /// Arrays default to null; nothing here fills them.
    /// </summary>
    public string[] Messages;
    public string[] ReCallMessages;
    public string[] RejectMessages;

    public GameAction IgnoreAction;
    public GameAction AnswerAction;
    public GameAction FinishAction;
  }
}

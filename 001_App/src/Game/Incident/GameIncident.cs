/*
 * Holds the runtime model of a story incident and the plain records that surround it. A
 * GameIncident is built from a GameIncidentData record and turned back into one by ToData. On load
 * it looks up its spawner spec by name through the content store and recreates its implementation
 * object from a code; that object then reads its state from the Arguments dictionary. ToData first
 * lets the same object write its state back into that dictionary. ReplaceVars fills "[[Name]]"
 * placeholders from those arguments, and GameIncidentMakers finds the current story's makers and
 * factories by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Incident;
using App.DB.Data;
using App.DB.Support;
using App.Game.Act;
using App.Game.Context;
using App.Game.Incident.Impl;
using App.Game.Incident.Maker;
using App.Game.Support;
using Common;
using Common.DI;
using Common.Types;
using Common.Unity.Ext;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace App.Game.Incident {
    public class GameIncidentInitiator {
        public DataTypes.Story.StoryCharacter Character;
        public AlienRace Race;
        
        public string IncomingName;
    }

    public class GameIncident : ILoadableData<GameIncidentData> {
        public string Uid;
        public string Icon;
        public string Source;
        public string SourceType;

        public GameIncidentInitiator Initiator;
        
        public GameIncidentShowTime ShowTime; // when incident should be showed for user
        
        public GameIncidentShowType ShowType; // where incident should be showed for user from list
        public string ShowTypeOption; // option for show type, for example menu identity
        
        public GameIncidentState State;
        
        public IncidentSpawnerSpec Spawner;
        
        public string Title;
        public string SubTitle;
        public string Description;
        public string Image;
        
        public string[] NewsText;

        /// <summary>
        /// These two levels are not assigned by the data constructor or written by ToData, so a
        /// loaded incident keeps the 0.5 defaults.
        /// </summary>
        public float WowEffectLevel = 0.5f;
        public float DifficultLevel = 0.5f;

        /// <summary>
        /// ReplaceVars turns this number into the localized day label that replaces "[[Duration]]".
        /// </summary>
        public int Duration = 1;
        public bool EndAfterShow;
        
        /// <summary>
        /// The incident and its Impl share this dictionary: Impl reads its state from it in the
        /// data constructor and writes its state into it in ToData.
        /// </summary>
        public Dictionary<string, object> Arguments = new Dictionary<string, object>();
        
        public GameContext Context;
        public GameContext EndContext;
        
        public int Delay;
        public int CreatedDay;
        public int BeginDay;

        public GameIncidentAnswer[] Answers;
        public int SelectedAnswer;
        
        public AbstractIncidentImpl Impl;
        
        public GameAction BeginAction;
        public GameAction EndAction;

        /// <summary>
        /// Each new incident gets a fresh GUID so it has an identifier before it is first saved.
        /// </summary>
        public GameIncident() {
            Uid = Guid.NewGuid().ToString();
        }
        
        public GameIncident(GameIncidentData data) {
            Initiator = data.Initiator;
            
            // A null or empty stored Uid is replaced by a new GUID, so every loaded incident has
            // one.
            Uid = string.IsNullOrEmpty(data.Uid) ? Guid.NewGuid().ToString() : data.Uid;
            ShowTime = data.ShowTime;
            ShowType = data.ShowType;
            ShowTypeOption = data.ShowTypeOption;
            State = data.State;
            Title = data.Title;
            Source = data.Source;
            SourceType = data.SourceType;
            Icon = data.Icon;
            SubTitle = data.SubTitle;
            Description = data.Description;
            Image = data.Image;
            NewsText = data.NewsText;
            Duration = data.Duration;
            Arguments = data.Arguments;
            Delay = data.Delay;
            CreatedDay = data.CreatedDay;
            BeginDay = data.BeginDay;
            Answers = data.Answers;
            // The spawner is stored only as its name and is looked up again here, with null passed
            // to Apply as the fallback result.
            Spawner = Deps.ContentStore.Apply(new DependencyExistsApplyHandle<IncidentSpawnerSpec, ContentStore>(it => it.Find<IncidentSpawnerSpec>(data.Spawner)), null);
            Context = data.Context;
            BeginAction = data.BeginAction;
            EndContext = data.EndContext;
            EndAction = data.EndAction;
            // Impl is created last and receives this incident. Its Deserialize call must come
            // after Arguments is assigned above, because it reads its state from that dictionary.
            // A null Impl skips the call.
            Impl = IncidentImpls.Create(data.Impl, this);
            Impl?.Deserialize(Arguments);
        }

        public GameIncidentData ToData() {
            // Serialize runs before the record is built, so the Arguments dictionary placed in the
            // record already holds the Impl's latest state.
            Impl?.Serialize(Arguments);
            return new GameIncidentData {
                Uid = Uid, 
                ShowType = ShowType,
                ShowTypeOption = ShowTypeOption,
                ShowTime = ShowTime,
                Initiator = Initiator,
                State = State,
                Source = Source,
                SourceType = SourceType,
                Icon = Icon,
                Title = Title,
                SubTitle = SubTitle,
                Description = Description,
                Image = Image,
                NewsText = NewsText,
                Duration = Duration,
                Arguments = Arguments,
                Delay = Delay,
                CreatedDay = CreatedDay,
                BeginDay = BeginDay,
                Answers = Answers,
                Spawner = Spawner == null ? null : Spawner.GetName(),
                Impl = Impl?.Code,
                BeginAction = BeginAction,
                EndAction = EndAction,
                Context = Context,
                EndContext = EndContext,
            };
        }

        /// <summary>
        /// Spawner-declared arguments are replaced first, using each argument's own formatter. The
        /// remaining keys are replaced next with ToString, and null values are skipped. Duration
        /// and Title come last. For example, with Arguments {"Count": 3} and a spawner that
        /// declares no Count, "Lost [[Count]] in [[Duration]]" becomes "Lost 3 in " plus the
        /// localized day label. Text inserted by an earlier pass can still be replaced by a later
        /// pass.
        /// </summary>
        public string ReplaceVars(string text) {
            if (Spawner != null) {
                foreach (var arg in Spawner.Arguments) {
                    if (Arguments.TryGetValue(arg.Name, out var value)) {
                        text = text.Replace("[[" + arg.Name + "]]", arg.GetValueFormatted(value));
                    }
                }
            }

            foreach (var arg in Arguments) {
                if (arg.Value != null) {
                    text = text.Replace("[[" + arg.Key + "]]", arg.Value.ToString());
                }
            }
            
            text = text.Replace("[[Duration]]", L18N.T("gm.day.s.what.label", Duration));
            text = text.Replace("[[Title]]", L18N.Expr(Title));
            return text;
        }
        
        public override string ToString() {
            return $"({Impl?.Code}, spawner={(Spawner == null ? "Unknown" : Spawner.GetName())}, title='{Title}', duration={Duration}, delay={Delay}, arguments={string.Join(", ", Arguments)})";
        }
    }
    
    /// <summary>
    /// A class-level attribute that carries a code and a list of argument names.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    // ReSharper disable once MemberCanBePrivate.Global
    public class GameIncidentInfo : Attribute {   
        public string Code { get; }
        
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public string[] Arguments { get; }

        public GameIncidentInfo(string code, params string[] arguments) {
            Code = code;
            Arguments = arguments;
        }
    }

    public class GameIncidentAnswer {
        public string Title;
        public string ResultText;
        public GameResources Cost;
        public bool Cancel;
        /// <summary>
        /// Defaults to an empty array, so it is not null unless a caller assigns null.
        /// </summary>
        public string[] Actions = Array.Empty<string>();
        public GameAction Action;
    }

    public static class GameIncidentMakers {
        /// <summary>
        /// Both arrays are read from the current story on every access, with an empty array as the
        /// fallback result when no story is available.
        /// </summary>
        public static AbstractIncidentMaker[] All => Deps.Story.Apply(For<DataTypes.Story.Story>.HandleExists(it => it.IncidentMakers), Array.Empty<AbstractIncidentMaker>());
        public static AbstractIncidentFactory[] Factories => Deps.Story.Apply(For<DataTypes.Story.Story>.HandleExists(it => it.IncidentFactories), Array.Empty<AbstractIncidentFactory>());

        /// <summary>
        /// Returns the first maker whose name matches, ignoring case, or null when none does.
        /// </summary>
        public static AbstractIncidentMaker ByName(string name) => 
            All.FirstOrDefault(it => String.Equals(it.name, name, StringComparison.OrdinalIgnoreCase));
        
        public static AbstractIncidentFactory ByFactoryName(string name) => 
            Factories.FirstOrDefault(it => String.Equals(it.name, name, StringComparison.OrdinalIgnoreCase));
    }

    public class GameStorytellerMakerCall {
        public string Name;
        public float NegativeScore;
        public GameDate Date;
        
        public GameStorytellerMakerCall() { }
        
        public GameStorytellerMakerCall(AbstractIncidentMaker maker, float negativeScore = 0) {
            if (maker == null) {
                throw new ArgumentNullException(nameof(maker));
            }
            
            // Stores the type's full name without the maker namespace prefix, so
            // "App.Game.Incident.Maker.Foo" becomes "Foo". The call is stamped with the current
            // game date.
            Name = maker.GetType().FullName?.Replace("App.Game.Incident.Maker.", "");
            NegativeScore = negativeScore;
            Date = GameDate.Now;
        }
    }

    public class GameStorytellerData {
        public float NegativeScore;
        public List<string> Locks;
        public List<string> DisableIncidents;
        public List<string> DisableIncidentsWithStars;
        public List<GameIncidentData> Incidents;
        public List<GameIncidentData> Prototypes;
        public Dictionary<string, int> IncidentCounters;
        public Dictionary<string, GameDate> LastIncidentSpawnDates;
        public List<GameStorytellerMakerCall> MakerCalls;
    }
}

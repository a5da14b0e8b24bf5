/*
 * Holds one player task: its identity, state, display text and images, end conditions, reward,
 * free-form Data and the script that drives it. The task converts to and from GameTaskData.
 * Loading builds the script from its stored name and restores the script's state from Data; saving
 * lets the script write back into Data first. Image paths are resolved into sprites lazily, on
 * first access.
 */
using System;
using System.Collections.Generic;
using App.BehaviourX;
using App.DB.Data;
using App.DB.Support;
using App.Game.Act;
using App.Game.Context;
using App.Game.Task.Scripts;
using Common.GFX;
using Common.Types;
using Common.UX;
using UnityEngine;

#nullable enable
namespace App.Game.Task
{
    public class GameTask : ILoadableData<GameTaskData>, IToRichText
    {
        /// <summary>
        /// Uid keys the script's trigger registration; Code is the spawner name the manager uses to
        /// track completion.
        /// </summary>
        public string Uid;
        public string Code;
        public GameTaskState State;
        
        public string? Title;
        public string? Description;
        public string? DoneDescription;
        public string? Image;
        public string? DoneImage;
        public string[]? Highlights;
        
        public GameContext? EndHighlightContext;
        public GameContext? EndContext;
        public GameAction? EndAction;
        
        public AbstractTaskScript? Script;
        /// <summary>
        /// Ticks left before a NEW task's script begins; the manager counts it down each cycle.
        /// </summary>
        public int Delay;

        public string? Video;
        public bool Read;

        private Sprite[]? imageSprites;
        private Sprite[]? doneImageSprites;
        
        /// <summary>
        /// Tries an icon pack sprite first, then every sprite at the Resources path. Only the
        /// blank-path and Resources results are stored in the cache field; an icon pack hit is
        /// wrapped in a new array on each call.
        /// </summary>
        public Sprite[] ImageSprites
        {
            get
            {
                if (imageSprites != null) return imageSprites;
                if (string.IsNullOrWhiteSpace(Image)) return imageSprites = Array.Empty<Sprite>();

                var packSprite = IconPacks.Get(Image!);
                if (packSprite != null)
                {
                    return new [] { packSprite };
                }

                return imageSprites = Resources.LoadAll<Sprite>(Image!);
            }
        }
        
        /// <summary>
        /// Same lookup as ImageSprites, applied to DoneImage.
        /// </summary>
        public Sprite[] DoneImageSprites
        {
            get
            {
                if (doneImageSprites != null) return doneImageSprites;
                if (string.IsNullOrWhiteSpace(DoneImage)) return doneImageSprites = Array.Empty<Sprite>();

                var packSprite = IconPacks.Get(DoneImage!);
                if (packSprite != null)
                {
                    return new [] { packSprite };
                }

                return doneImageSprites = Resources.LoadAll<Sprite>(DoneImage!);
            }
        }

        public GameResources Reward = new GameResources();
        public Dictionary<string, object?> Data = new Dictionary<string, object?>();

        /// <summary>
        /// New tasks get a random GUID; Code and the text fields stay null until set.
        /// </summary>
        public GameTask()
        {
            Uid = Guid.NewGuid().ToString();
        }

        public GameTask(GameTaskData data)
        {
            Code = data.Code;

            // A blank stored Uid gets a new GUID, so such data still yields a usable trigger key.
            Uid = string.IsNullOrWhiteSpace(data.Uid) ? Guid.NewGuid().ToString() : data.Uid;
            State = data.State;

            Delay = data.Delay;
            Read = data.Read;
            
            Title = data.Title;
            Video = data.Video;
            Image = data.Image;
            DoneImage = data.DoneImage;

            Description = data.Description;
            DoneDescription = data.DoneDescription;
            Data = data.Data;
            Reward = data.Reward;
            Highlights = data.Highlights;

            EndContext = data.EndContext;
            EndAction = data.EndAction;
            EndHighlightContext = data.EndHighlightContext;
            
            // A null script name yields a SimpleTaskScript. Deserialize runs after Data is
            // assigned, so the script can read its saved state from it.
            Script = AbstractTaskScript.Create(data.Script, this);
            Script?.Deserialize(Data);
        }

        public GameTaskData ToData()
        {
            // Script state goes into Data before the snapshot, so it is included in the saved
            // dictionary.
            Script?.Serialize(Data);
            
            return new GameTaskData()
            {
                Uid = Uid,
                Code = Code,
                
                Delay = Delay,
                Read = Read,
                
                Title = Title,
                Video = Video,
                Image = Image,
                DoneImage = DoneImage,

                Description = Description,
                DoneDescription = DoneDescription,
                
                Script = Script?.Code,
                
                Highlights = Highlights,
                Data = Data,
                State = State,
                Reward = Reward,
                
                EndContext = EndContext,
                EndAction = EndAction,
                EndHighlightContext = EndHighlightContext
            };
        }

        public string ToRichText()
        {
            // Bold title, a line break, then the description passed through WordWrapped with 100.
            var builder = new RichTextBuilder();

            builder
                .AppendBolded(L18N.ExprOrT(Title))
                .AppendLine()
                .Append(L18N.ExprOrT(Description).WordWrapped(100));
            
            return builder.ToString();
        }
    }
}

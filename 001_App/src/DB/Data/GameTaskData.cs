/*
 * Serializable state of one task: code, delay and read flag, title, video, images and descriptions
 * for before and after it is done, the script code, highlight names, free data, state, reward, and
 * the context and action for its end plus a context for its end highlight.
 */
using System;
using System.Collections.Generic;
using App.BehaviourX;
using App.Game.Act;
using App.Game.Context;
using App.Game.Task;

namespace App.DB.Data {

    [Serializable]
    public class GameTaskData {
        public string Uid;
        public string Code;
        public int Delay;
        public bool Read;
        public string Title;
        public string Video;
        public string Image;
        public string DoneImage;
        public string Description;
        public string DoneDescription;
        /// <summary>
        /// Code of the task script.
        /// </summary>
        public string Script;
        public string[] Highlights;
        public Dictionary<string, object> Data;
        public GameTaskState State;
        public GameResources Reward;
        public GameContext EndContext;
        public GameAction EndAction;
        public GameContext EndHighlightContext;
    }
}

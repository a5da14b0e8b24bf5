/*
 * Data-only asset describing a task spawner: its group, manual flag, spawn probability, condition
 * and delay, the texts and media shown before and after completion, a script, the contexts and
 * actions for start and end, reward ranges and highlights. It has no methods and holds no
 * behaviour of its own.
 */
using System.Collections.Generic;
using App.BehaviourX;
using App.Game.Act;
using App.Game.Context;
using Common;
using UnityEngine;

namespace App.DataTypes.Task
{
    [CreateAssetMenu(fileName = "Task Spawner", menuName = "Spawners/Task Spawner", order = 0)]
    public class TaskSpawnerSpec : ScriptableObject
    {
        public string Group;

        public bool Manually;

        /// <summary>
        /// Probability defaults to 1, and Condition starts as a new instance so it is not null on a
        /// fresh asset.
        /// </summary>
        public float Probability = 1f;

        public TaskSpawnerConditionSpec Condition = new TaskSpawnerConditionSpec();

        public int Delay;

        public string Title;

        public string Description;

        public string DoneDescription;

        public Dictionary<string, object> Data;

        public string Video;

        public string Image;

        public string DoneImage;

        public string Script;

        public GameContext Context;

        public GameAction BeginAction;

        public GameContext EndHighlightContext;

        public GameContext EndContext;

        public GameAction EndAction;

        public GameResourceRanges Reward;

        public string[] Highlights;
    }
}

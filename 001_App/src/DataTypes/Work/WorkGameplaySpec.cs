/*
 * Editor-authored asset that holds a hiring cost and a list of firing options; each option pairs a
 * title, translated on read, with a GameResources cost.
 */
using System;
using App.BehaviourX;
using Common.Types;
using Common;
using Common.Audio;
using Common.Ext;
using Common.Types;
using Common.Unity;
using Common.UX;
using UnityEngine;

namespace App.DataTypes.Work
{
    [CreateAssetMenu(
        fileName = "WorkGameplaySpec",
        menuName = "Work/GameplaySpec",
        order = -1
    )]
    public class WorkGameplaySpec : ScriptableObject
    {
        [SerializeField] private GameResources hireCost;
        [SerializeField] private WorkGameplayFireOptionSpec[] fireOptions;

        public GameResources HireCost => hireCost;
        public WorkGameplayFireOptionSpec[] FireOptions => fireOptions;
    }

    [Serializable]
    public class WorkGameplayFireOptionSpec
    {
        [SerializeField] private string title;
        [SerializeField] private GameResources cost;

        /// <summary>
        /// T() runs on every read, so the serialized title serves as the translation key.
        /// </summary>
        public string Title => title.T();
        public GameResources Cost => cost;
    }
}

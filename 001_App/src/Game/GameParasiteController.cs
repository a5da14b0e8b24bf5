/*
 * Marked obsolete in favour of GameParasiteSystem. The component hooks its Tick handler to the
 * universe "Tick" trigger in Awake and removes it in OnDestroy. It carries serialized spawn
 * settings, a hive station object and a parasite resource, and injects the station, migration and
 * story.
 */
using System;
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Trait;
using App.Game.Notification;
using Common;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game
{
    [Obsolete("Use GameParasiteSystem instead")]
    public partial class GameParasiteController : MonoBehaviour
    {
        [SerializeField]
        int minParasiteSpawnHive = 300;

        [SerializeField]
        float minParasiteSpawnPropability = 0.05f;

        [Space]
        [SerializeField]
        StoryStationObject hiveStationObject;

        [SerializeField]
        StoryResource parasiteResource;

        readonly Inject<GameSpaceStation> station;
        readonly Inject<GameUniverseMigration> migration;
        readonly Inject<Story> story;

        void Awake()
        {
            GameUniverse.Triggers.On("Tick", Tick);
        }

        void OnDestroy()
        {
            GameUniverse.Triggers.Off("Tick", Tick);
        }
    }
}

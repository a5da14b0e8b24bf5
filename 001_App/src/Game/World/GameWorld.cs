/*
 * Holds the world's entities and systems and runs the systems in groups chosen by
 * GameWorldSystemKind. Tick and Render run their kinds on the caller's thread, while the
 * background kinds go to one BackgroundExecutor. Every run passes through Update, which lets one
 * run proceed at a time and skips any run started meanwhile instead of queuing it. Entities
 * created during a run are parked and merged when it ends, and destroyed entities are dropped by
 * CleanUp at most once every three seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common;
using Common.Ext;
using Common.Unity;
using UnityEngine;
using Utils = Common.Ext.Utils;

namespace App.Game.World
{
    public class GameWorld
    {
        public static GameWorld Get()
        {
            return Deps.World.Get;
        }

        private readonly IDictionary<Type, GameWorldSystem> systemsByType = new Dictionary<Type, GameWorldSystem>();
        private readonly IDictionary<ulong, GameWorldEntity> entities = new Dictionary<ulong, GameWorldEntity>();
        private readonly List<GameWorldSystem> systems = new();
        /// <summary>
        /// Holds entities created while updating is set; EachComponent sees them only after the run
        /// that created them finishes.
        /// </summary>
        private readonly IDictionary<ulong, GameWorldEntity> createdEntitiesWhenUpdating = new Dictionary<ulong, GameWorldEntity>();
        private readonly BackgroundExecutor backgroundExecutor = new("GameWorld-Background", global::System.Threading.ThreadPriority.Normal);
        private ulong lastEntityId;
        private float cleanUpFiredTime;
        private readonly object mutex = new();
        private bool updating;
        private bool backgroundExecuting;
        private bool backgroundExecutingLowPriority;
        private int tick;
        private int backgroundPassTicks;
        private bool firstTick = true;

        private int renderTick;
        private bool renderBackgroundExecuting;

        public GameWorld()
        {
        }

        /// <summary>
        /// Each configured system asset is cloned with Instantiate, so the world ticks copies, in
        /// array order, not the assets themselves.
        /// </summary>
        public GameWorld(GameWorldConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new Exception("Game world configuration cannot be null");
            }

            foreach (var gameWorldSystem in configuration.Systems)
            {
                AddSystem(UnityEngine.Object.Instantiate(gameWorldSystem));
            }
        }

        public void Tick()
        {
            Update(GameWorldSystemKind.GAME);
        }

        public void TickBackground()
        {
            if (!backgroundExecuting)
            {
                backgroundExecuting = true;
                backgroundPassTicks = 0;
                backgroundExecutor.Execute(() =>
                {
                    try
                    {
                        // The first pass runs GAME_BACKGROUND, and so do counts 2 to 4. Count 5
                        // runs GAME_BACKGROUND_LOW_PRIORITY instead and restarts the count, so one
                        // pass in five is low priority. The count advances even when Update
                        // returns early because another run holds it.
                        tick++;
                        if (firstTick)
                        {
                            Update(GameWorldSystemKind.GAME_BACKGROUND);
                        }
                        else if (tick >= 5)
                        {
                            tick = 0;
                            Update(GameWorldSystemKind.GAME_BACKGROUND_LOW_PRIORITY);
                        }
                        else
                        {
                            Update(GameWorldSystemKind.GAME_BACKGROUND);
                        }
                    }
                    finally
                    {
                        firstTick = false;
                        backgroundExecuting = false;
                    }
                }, null);
            }
            else
            {
                // Counts calls made while a pass is still running; past 120 of them the executor
                // is interrupted, and the count restarts with the next pass.
                backgroundPassTicks++;
                if (backgroundPassTicks <= 120)
                {
                    return;
                }
                
                Debug.LogError("Background execution is taking too long, interrupting");
                backgroundExecutor.Interrupt();
            }
        }

        public void Render()
        {
            renderTick++;

            Update(GameWorldSystemKind.RENDER);

            // Every tenth call also runs RENDER_LOW_PRIORITY. The counter is reset in finally, so
            // after a throwing system the next attempt still waits ten calls, and the background
            // render step is not scheduled that time.
            if (renderTick < 10)
            {
                return;
            }

            try
            {
                Update(GameWorldSystemKind.RENDER_LOW_PRIORITY);
            }
            finally
            {
                renderTick = 0;
            }

            // At most one RENDER_LOW_PRIORITY_BACKGROUND run is pending at a time; a tenth call
            // that finds one pending skips it.
            if (!renderBackgroundExecuting)
            {
                renderBackgroundExecuting = true;
                backgroundExecutor.Execute(() =>
                {
                    try
                    {
                        Update(GameWorldSystemKind.RENDER_LOW_PRIORITY_BACKGROUND);
                    }
                    finally
                    {
                        renderBackgroundExecuting = false;
                    }
                }, null);
            }
        }

        private void Update(GameWorldSystemKind kind)
        {
            lock (mutex)
            {
                // A run already in progress, from any thread or from a system calling back in,
                // makes this call a no-op for its whole kind.
                if (updating)
                {
                    return;
                }

                updating = true;
            }

            var entitiesChanged = false;
            try
            {
                // The count is read once, so systems added during the loop wait for the next run;
                // within a kind, systems tick in the order they were added.
                for (int count = systems.Count, i = 0; i < count; i++)
                {
                    var system = systems[i];
                    if (system.TickKind != kind)
                    {
                        continue;
                    }

                    if (system.TryTick(this))
                    {
                        entitiesChanged = true;
                    }
                }

                if (entitiesChanged)
                {
                    CleanUp();
                }
            }
            finally
            {
                try
                {
                    lock (mutex)
                    {
                        // Buffered entities are merged only after the systems finish, so the
                        // entities dictionary is not changed during the run.
                        foreach (var (key, value) in createdEntitiesWhenUpdating)
                        {
                            Execution.RunSafe(() => entities[key] = value);
                        }

                        createdEntitiesWhenUpdating.Clear();
                    }
                }
                finally
                {
                    // This sits in its own finally so the flag clears even if the merge throws;
                    // otherwise every later run would be skipped.
                    updating = false;
                }
            }
        }

        private void CleanUp()
        {
            // Skips unless at least three seconds have passed since the last cleanup, using
            // Time.time obtained through the Dispatcher.
            if (Dispatcher.Apply(() => Dispatcher.IsMainThread ? Time.time : 0) - cleanUpFiredTime < 3)
            {
                return;
            }

            cleanUpFiredTime = Dispatcher.Apply(() => Dispatcher.IsMainThread ? Time.time : 0);
            // Ids are collected first and removed afterwards because a Dictionary cannot be
            // modified while its Values are enumerated; the list is allocated only when something
            // is destroyed.
            List<ulong> idsToRemove = null;
            foreach (var entity in entities.Values)
            {
                if (!entity.IsDestroyed)
                {
                    continue;
                }

                idsToRemove ??= new List<ulong>();
                idsToRemove.Add(entity.Id);
            }

            if (idsToRemove != null)
            {
                foreach (var id in idsToRemove)
                {
                    entities.Remove(id);
                }
            }
        }

        private void AddSystem(GameWorldSystem system)
        {
            lock (mutex)
            {
                var systemType = system.GetType();
                Debug.Log("Adding system " + systemType);
                systems.Add(system);
                // A second system of the same runtime type is still ticked but replaces the first
                // for GetSystem lookups.
                systemsByType[systemType] = system;
            }
        }

        public T GetSystem<T>() where T : GameWorldSystem
        {
            // Looks up the exact runtime type, so asking for a base type or an unregistered one
            // throws KeyNotFoundException.
            return (T)systemsByType[typeof(T)];
        }

        public GameWorldEntity CreateEntity(params IGameWorldComponent[] components)
        {
            lock (mutex)
            {
                lastEntityId++;
                var entity = new GameWorldEntity(lastEntityId, components);
                if (updating)
                {
                    createdEntitiesWhenUpdating[lastEntityId] = entity;
                }
                else
                {
                    entities[lastEntityId] = entity;
                }

                return entity;
            }
        }

        public GameWorldEntity CreateEntity(GameWorldEntity origin)
        {
            lock (mutex)
            {
                lastEntityId++;
                var entity = new GameWorldEntity(lastEntityId, origin);
                if (updating)
                {
                    createdEntitiesWhenUpdating[lastEntityId] = entity;
                }
                else
                {
                    entities[lastEntityId] = entity;
                }

                return entity;
            }
        }

        public GameWorldEntity CreateEntity(GameWorldEntity origin, params IGameWorldComponent[] components)
        {
            var entity = CreateEntity(origin);
            entity.Add(origin);
            Utils.ForEach(components, component => { entity.Add(component); });

            return entity;
        }

        public void EachComponent<T>(EachComponentCallback<T> callback) where T : IGameWorldComponent
        {
            foreach (var entity in entities.Values)
            {
                // An entity already marked Iterating, for instance by an outer EachComponent that
                // reached it, is skipped so a nested call does not revisit it.
                if (entity.Iterating)
                {
                    continue;
                }

                entity.Iterating = true;
                var componentsProcessed = 0;
                try
                {
                    if (entity.IsDestroyed)
                    {
                        continue;
                    }

                    var interrupted = false;
                    var components = entity.Components;

                    for (int i = components.Count, index = 0; index < i; index++)
                    {
                        if (components[index] is not T component)
                        {
                            continue;
                        }

                        componentsProcessed++;
                        // A callback returning false ends the whole walk over all entities, not
                        // just this one; the finally still resets the flag.
                        if (!callback(component, entity))
                        {
                            interrupted = true;
                            break;
                        }

                        if (entity.IsDestroyed)
                        {
                            break;
                        }
                    }

                    if (interrupted)
                    {
                        return;
                    }
                }
                catch (Exception e)
                {
                    // An exception is logged with the entity id, and the walk moves on to the next
                    // entity.
                    UnityEngine.Debug.LogError("Entity id: " + entity.Id);
                    UnityEngine.Debug.LogError(e);
                }
                finally
                {
                    entity.Iterating = false;
                    // Pending removals are applied only for entities where a matching component
                    // was visited.
                    if (componentsProcessed > 0)
                    {
                        var removedComponents = entity.RemovedComponents;
                        if (removedComponents != null && removedComponents.Count > 0)
                        {
                            entity.CleanUp();
                        }
                    }
                }
            }
        }
    }
}

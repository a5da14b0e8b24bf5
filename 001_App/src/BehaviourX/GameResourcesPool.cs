/*
 * Reuses GameResources instances. Get pops an idle instance and clears it, or creates a new one,
 * and records it as busy. ReturnAll moves every handed-out instance back to idle at once, so
 * callers must stop using them after that call. Both methods run under one lock.
 */
using System.Collections.Generic;

namespace App.BehaviourX
{
    public class GameResourcesPool
    {
        readonly Stack<GameResources> pool = new Stack<GameResources>();
        readonly Stack<GameResources> busyPool = new Stack<GameResources>();
        readonly object mutex = new object();

        public GameResources Get()
        {
            lock (mutex)
            {
                if (pool.TryPop(out var gameResources))
                {
                    gameResources.Clear();
                    busyPool.Push(gameResources);
                    return gameResources;
                }

                var res = new GameResources();
                busyPool.Push(res);
                return res;
            }
        }

        public void ReturnAll()
        {
            lock (mutex)
            {
                while (busyPool.TryPop(out var gameResources))
                {
                    pool.Push(gameResources);
                }
            }
        }
    }
}

/*
 * Checks named elements of the game universe against opened, closed, broken and not-broken lists,
 * combining them with the ANY, NOT_ALL or ALL mode held in Logic. A null list is skipped, so only
 * the lists that are set constrain the result. Each element is looked up through Deps.Universe,
 * with false as the fallback value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.DI;

namespace App.Game.Context {
    [Serializable]
    public class GameContextElement : IGameContextCondition {
        public GameContextLogic Logic;
        public List<string> Opened;
        public List<string> Closed;
        public List<string> Broken;
        public List<string> NotBroken;

        public bool IsTrue(Object source = null) {
            // The local helpers pass false as the Apply fallback, so without a universe every test
            // is false; IsClosed then is false too, not the negation of IsOpened.
            bool IsOpened(string element) {
                return Deps.Universe.Apply(
                    new DependencyExistsApplyHandle<bool, GameUniverse>(it => it.IsOpenedElement(element)), false);
            }

            bool IsClosed(string element) {
                return Deps.Universe.Apply(
                    new DependencyExistsApplyHandle<bool, GameUniverse>(it => !it.IsOpenedElement(element)), false);
            }

            bool IsBroken(string element) {
                return Deps.Universe.Apply(
                    new DependencyExistsApplyHandle<bool, GameUniverse>(it => it.IsBrokenElement(element)), false);
            }

            switch (Logic) {
                // Each set list must have at least one match; an empty list fails because Any on
                // it is false. NotBroken fails only when every element in it is broken.
                case GameContextLogic.ANY:
                    if (Opened != null && !Opened.Any(IsOpened)) {
                        return false;
                    }

                    if (Closed != null && !Closed.Any(IsClosed)) {
                        return false;
                    }

                    if (Broken != null && !Broken.Any(IsBroken)) {
                        return false;
                    }

                    if (NotBroken != null && NotBroken.All(IsBroken)) {
                        return false;
                    }

                    return true;
                // A set list fails when every element matches, so an empty list also fails, since
                // All on it is true.
                case GameContextLogic.NOT_ALL:
                    if (Opened != null && Opened.All(IsOpened)) {
                        return false;
                    }

                    if (Closed != null && Closed.All(IsClosed)) {
                        return false;
                    }

                    if (Broken != null && Broken.All(IsBroken)) {
                        return false;
                    }

                    if (NotBroken != null && NotBroken.All(it => !IsBroken(it))) {
                        return false;
                    }

                    return true;
                // Every element of a set list must match, and an empty list passes. Unknown Logic
                // values fall through to this mode.
                case GameContextLogic.ALL:
                default:
                    if (Opened != null && !Opened.All(IsOpened)) {
                        return false;
                    }

                    if (Closed != null && !Closed.All(IsClosed)) {
                        return false;
                    }

                    if (Broken != null && !Broken.All(IsBroken)) {
                        return false;
                    }

                    if (NotBroken != null && NotBroken.Any(IsBroken)) {
                        return false;
                    }

                    return true;
            }
        }
    }
}

/*
 * Combines optional movie checks: whether the movie director is busy showing, whether a named
 * story movie was skipped, or, when no skip flag is set, whether the named movie is the one
 * playing now. Every check that is set must hold, and a missing service makes it fail.
 */
using System;
using App.Systems;
using App.DataTypes.Story;
using Common.DI;
using Common.Unity.Ext;
using UnityEngine;

namespace App.Game.Context {
    [Serializable]
    public class GameContextMovie : IGameContextCondition {
        public string Name;
        public bool? Busy;
        public bool? Skipped;

        public bool IsTrue(object source = null) {
            if (Busy != null) {
                if (Dependency.TryGet(out MovieDirector it)) {
                    if (it.IsShowing != Busy) {
                        return false;
                    }
                } else {
                    return false;
                }
            }

            // When Skipped is set, Name only selects the story movie to inspect. It is not
            // compared with the movie now playing.
            if (Skipped != null) {
                var movie = Deps.StoryUniverse.Apply(
                    new DependencyExistsApplyHandle<StoryMovie, StoryUniverse>(
                        it => it.GetMovie(Name)),
                    null);
                // A movie that can't be resolved, including the case with no story universe, is
                // logged and counts as false.
                if (movie == null) {
                    Debug.LogError("Cannot find movie - " + Name + " for checking skipped flag");
                    return false;
                }

                if (movie.Skipped != Skipped) {
                    return false;
                }
            } else if (Name != null) {
                if (Dependency.TryGet(out MovieDirector it)) {
                    if (it.CurrentMovie == null) {
                        return false;
                    }

                    // Names are compared ignoring case, so "Intro" matches "intro".
                    if (!String.Equals(it.CurrentMovie.GetName(), Name, StringComparison.InvariantCultureIgnoreCase)) {
                        return false;
                    }
                } else {
                    return false;
                }
            }

            return true;
        }
    }
}

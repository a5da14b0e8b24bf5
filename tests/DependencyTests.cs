/*
 * Tests Common.DI. OnExists callbacks wait for a binding, or run at once when one already exists.
 * Scene-scoped bindings end when another scene loads, and their instances are told while the
 * scene's other bindings are still in place. Inject finds components only in the current scene.
 */
using Common.DI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class DependencyTests
    {
        private class Service { }

        private class Probe : MonoBehaviour { }

        private class Scoped : IDestroiable
        {
            public bool Destroyed, OthersBound;
            /// <summary>
            /// Records that it was destroyed and whether Service was still bound at that moment.
            /// </summary>
            public void OnDestroyInstance() => (Destroyed, OthersBound) = (true, Dependency.Exists<Service>());
        }

        [Fact]
        public void OnExistsWaitsForRegistrationAndRunsAtOnceAfter()
        {
            Service seen = null;
            // The callback is registered before any binding, so it cannot run yet.
            Dependency.OnExists<Service>(it => seen = it);
            Assert.Null(seen);
            Assert.False(Dependency.TryGet(out Service _));

            var service = new Service();
            // Binding the instance runs the waiting callback at once, with that instance.
            Scope.Scene.Bind<Service>().FromInstance(service);
            Assert.Same(service, seen);
            Assert.Same(service, Dependency.Get<Service>());

            Service again = null;
            // When the service is already bound, a new callback runs immediately.
            Dependency.OnExists<Service>(it => again = it);
            Assert.Same(service, again);
            // The binding is removed so that Service starts unbound elsewhere.
            Scope.Scene.Unbind<Service>();
        }

        [Fact]
        public void SceneBindingEndsWithItsSceneAndComponentsAreFoundInTheScene()
        {
            // Scene A builds a Probe component and scene B builds nothing. This lets the Probe's
            // presence show which scene is loaded.
            SceneManager.RegisterBuilder("DependencyTestA", _ => new GameObject("Probe").AddComponent<Probe>());
            SceneManager.RegisterBuilder("DependencyTestB", _ => { });
            SceneManager.LoadScene("DependencyTestA");
            // A frame runs so that the scene load and its builder take effect.
            EngineLoop.Frame();
            var scoped = new Scoped();
            Scope.Scene.Bind<Scoped>().FromInstance(scoped);
            Scope.Scene.Bind<Service>().FromInstance(new Service());
            Assert.True(Dependency.Exists<Scoped>());
            Assert.True(new Inject<Probe>().Exists);

            SceneManager.LoadScene("DependencyTestB");
            EngineLoop.Frame();
            // Loading scene B ends A's scene scope. Its bindings are gone, the Scoped instance was
            // told, and A's Probe is no longer found.
            Assert.False(Dependency.Exists<Scoped>());
            Assert.True(scoped.Destroyed);
            // Told while the scene's other services were still bound, as the game's GameTaskManager reaches its trigger manager.
            Assert.True(scoped.OthersBound);
            Assert.False(Dependency.Exists<Service>());
            Assert.False(new Inject<Probe>().Exists);
        }
    }
}

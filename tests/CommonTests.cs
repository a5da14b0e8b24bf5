using System.Collections.Generic;
using Common;
using Common.Audio;
using Common.Testing;
using Common.Types;
using Common.Unity.Views;
using Common.View;
using Common.UX;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CommonTests
    {
        [Fact]
        public void ObservableValueNotifiesOnlyWhenTheValueChanges()
        {
            var source = 1;
            var seen = new List<int>();
            var observable = ObservableValue<int>.Create(() => source, value => seen.Add(value));
            // Create reports the first value at once, before any Update.
            Assert.Equal(new[] { 1 }, seen);
            Assert.False(observable.Update());
            source = 2;
            Assert.True(observable.Update());
            // ForceUpdate reports even an unchanged value, so 2 is seen twice: [1, 2, 2].
            observable.ForceUpdate();
            Assert.Equal(new[] { 1, 2, 2 }, seen);
        }

        [Fact]
        public void TriggersRunOnOnceAndStopAfterOff()
        {
            var triggers = new Triggers();
            var calls = new List<string>();
            Trigger on = (name, arg) => calls.Add("on " + arg);
            triggers.On("Tick", on).Once("Tick", (name, arg) => calls.Add("once " + arg));
            triggers.Invoke("Tick", 1).Invoke("Tick", 2);
            triggers.Off("Tick", on).Invoke("Tick", 3);
            // The Once handler runs before the On handler on the first Invoke and never again;
            // after Off, Invoke 3 adds nothing.
            Assert.Equal(new[] { "once 1", "on 1", "on 2" }, calls);
            // A Triggers built with a list of names accepts only those names; invoking any other
            // throws.
            Assert.Throws<System.ArgumentException>(() => new Triggers("Tick").Invoke("Other"));
        }

        [Fact]
        public void L18NTranslatesFromCsvWithFallbackToEnglish()
        {
            // The greeting cell is quoted because it holds a comma.
            L18N.AddLanguage("en").LoadFromCsv("key,en\ngreeting,\"Hello, {0}\"\nonly.en,English\n");
            L18N.AddLanguage("fr").LoadFromCsv("key,fr\ngreeting,\"Bonjour, {0}\"\n");
            L18N.SetLanguage("fr");
            Assert.Equal("Bonjour, Bob", "greeting".T("Bob"));
            // A term missing from French falls back to English, and a term missing from both comes
            // back as its own key.
            Assert.Equal("English", "only.en".T());
            Assert.Equal("missing.term", "missing.term".T());
            // The language is global, so it is set back to English for the tests that follow.
            L18N.SetLanguage("en");
        }

        [Fact]
        public void L18NCsvKeepsADoubledQuoteInAQuotedCellAndTheRowsAfterIt()
        {
            var language = new L18NLanguage { Code = "en" };
            // Inside a quoted cell the doubled quote becomes one quote, the comma stays part of
            // the text, and the parser still reads the row after it.
            language.LoadFromCsv("key,en\nscreen,\"A 5\"\" screen, wide\"\nafter,After\n");
            Assert.Equal("A 5\" screen, wide", language.Terms["screen"]);
            Assert.Equal("After", language.Terms["after"]);
        }

        [Fact]
        public void TappingEachOfSeveralDirectorHighlightsClearsTheDirector()
        {
            var root = new GameObject("Highlights");
            root.AddComponent<HighlightManager>();
            HighlightElement Element(string code)
            {
                var element = new GameObject(code).AddComponent<HighlightElement>();
                element.transform.SetParent(root.transform, false);
                element.Code = code;
                element.HighlightSprite = Sprite.Blank("highlight");
                return element;
            }
            var first = Element("First");
            var second = Element("Second");
            // One engine frame runs before the director is made, so the elements have gone through
            // an update first.
            EngineLoop.Frame();

            var director = new HighlightDirector();
            director.SetHighlights(new[] { "First", "Second" });
            EngineLoop.Run(1f);
            // The click handlers take null event data here.
            first.OnPointerClick(null);
            second.OnPointerClick(null);

            Assert.True(director.IsCleared);
            // The world outlives the test, so the highlight tree is destroyed by hand.
            Object.DestroyImmediate(root);
        }

        [Fact]
        public void RichTextBuilderWrapsTextInTags()
        {
            var text = new RichTextBuilder().AppendBolded("Name").Append(": ").AppendColored(5, Color.red).ToString();
            // Red is written as RGBA hex, FF0000FF.
            Assert.Equal("<b>Name</b>: <color=#FF0000FF>5</color>", text);
        }

        private class RecordingTest : UnitTest
        {
            /// <summary>
            /// The list is static because the launcher makes its own instances; the test clears it
            /// before each launch.
            /// </summary>
            public static readonly List<string> Calls = new List<string>();
            public override void Before() => Calls.Add("before");
            public void TestFails() { Calls.Add("fails"); throw new System.InvalidOperationException(); }
            public void TestPasses() { Calls.Add("passes"); AssertEqual(1, 1); }
            public override void After() => Calls.Add("after");
        }

        [Fact]
        public void UnitTestLauncherRunsEveryTestMethodBetweenBeforeAndAfter()
        {
            RecordingTest.Calls.Clear();
            UnitTestLauncher.Launch<RecordingTest>();
            Assert.Equal("before", RecordingTest.Calls[0]);
            Assert.Equal("after", RecordingTest.Calls[^1]);
            // The failing method throws, yet the launcher goes on, and the passing method and
            // After still run.
            Assert.Contains("fails", RecordingTest.Calls);
            Assert.Contains("passes", RecordingTest.Calls);
        }

        private class FailingAssertTest : UnitTest
        {
            public void TestMismatch() => AssertEqual(1, 2);
        }

        [Fact]
        public void UnitTestLauncherReportsAFailedAssertAsFailed()
        {
            var log = GameAssets.Log(UnitTestLauncher.Launch<FailingAssertTest>);
            // The failure names the method with the class's full name, and no run is reported as
            // OK.
            Assert.Contains($"Failed to run unit test method {typeof(FailingAssertTest).FullName}.TestMismatch()", log);
            Assert.DoesNotContain("is OK!", log);
        }

        [Fact]
        public void AnAudioSourceWithRandomSoundsPlaysTheClipItPicked()
        {
            GameAssets.NewStory();
            Common.DI.Scope.Scene.Bind<AudioManager>().FromInstance(new GameObject("Audio").AddComponent<AudioManager>());
            // Each clip lasts one second: 44100 samples on one channel at 44100 Hz.
            SFX Sound(string name) => GameAssets.Asset<SFX>(name, ("clip", AudioClip.Create(name, 44100, 1, 44100, false)));
            var random = Sound("Random");
            var source = new GameObject("Source").AddComponent<DmAudioSource>();
            // The fields are private, so they are set by reflection. With a single random sound,
            // the pick is known in advance, and the assert shows that this sound plays in place of
            // the main one.
            foreach (var (field, value) in new (string, object)[] { ("sfx", Sound("Main")), ("randomSFX", new[] { random }) })
                typeof(DmAudioSource).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(source, value);
            source.Play();
            Assert.Same(random.Clip, source.GetComponent<AudioSource>().clip);
        }
    }
}

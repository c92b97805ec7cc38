// Stand-in for Unity's Animator, scene manager (UnityEngine.SceneManagement), keyword recognizer
// (UnityEngine.Windows.Speech, fed by phrases typed at the console) and UnityEngine.InputSystem.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>Prints what it is told; the animation events that the scene gives a trigger or state are sent after their time.</summary>
    public class Animator : Behaviour
    {
        [Serializable]
        public class AnimationEvent
        {
            public string on;
            public float time;
            public string method;
        }

        [SerializeField] private List<AnimationEvent> events = new();
        [SerializeField] private List<string> trueBools = new();
        internal readonly List<(float at, string method)> pending = new();

        /// <summary>The stand-in's own: the clip that a trigger or state starts sends this method after this time.</summary>
        public void AddEvent(string triggerOrState, float time, string method) => events.Add(new AnimationEvent { on = triggerOrState, time = time, method = method });

        public void SetTrigger(string name)
        {
            Engine.Print(this.name, "trigger " + name);
            Schedule(name);
        }

        public void Play(string stateName)
        {
            Engine.Print(name, "plays " + stateName);
            Schedule(stateName);
        }

        public void SetBool(string name, bool value)
        {
            Engine.Print(this.name, $"{name} = {value}");
            trueBools.Remove(name);
            if (value) trueBools.Add(name);
        }

        public bool GetBool(string name) => trueBools.Contains(name);

        /// <summary>Enabling plays the default state, whose events the scene gives under "Entry".</summary>
        private void OnEnable() => Schedule("Entry");

        private void Schedule(string name)
        {
            foreach (AnimationEvent e in events.Where(e => e.on == name)) pending.Add((Time.time + e.time, e.method));
        }

        internal void Tick()
        {
            if (!enabled) return;
            foreach ((float at, string method) due in pending.Where(p => Time.time >= p.at).ToList())
            {
                pending.Remove(due);
                gameObject.SendMessage(due.method);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public readonly struct Scene
    {
        public string name { get; }

        internal Scene(string name)
        {
            this.name = name;
        }
    }

    public static class SceneManager
    {
        internal static string activeName;

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        /// <summary>At the end of the frame, unloads what is not DontDestroyOnLoad and builds the scene registered under that name.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!Engine.scenes.ContainsKey(sceneName)) throw new ArgumentException($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
            Engine.sceneToLoad = sceneName;
            return Engine.sceneLoad = new AsyncOperation();
        }

        internal static void RaiseActiveSceneChanged(Scene old, Scene current) => activeSceneChanged?.Invoke(old, current);

        internal static void Reset() => activeSceneChanged = null;
    }
}

namespace UnityEngine.Windows.Speech
{
    public enum ConfidenceLevel
    {
        High, Medium, Low, Rejected
    }

    public readonly struct PhraseRecognizedEventArgs
    {
        public readonly string text;
        public readonly ConfidenceLevel confidence;

        internal PhraseRecognizedEventArgs(string text, ConfidenceLevel confidence)
        {
            this.text = text;
            this.confidence = confidence;
        }
    }

    public abstract class PhraseRecognizer : IDisposable
    {
        internal static readonly List<PhraseRecognizer> running = new();

        public delegate void PhraseRecognizedDelegate(PhraseRecognizedEventArgs args);

        public event PhraseRecognizedDelegate OnPhraseRecognized;

        public bool IsRunning => running.Contains(this);

        public void Start()
        {
            if (!IsRunning) running.Add(this);
        }

        public void Stop() => running.Remove(this);

        public void Dispose() => Stop();

        internal abstract string Match(string phrase);

        /// <summary>Raises every running recognizer that holds the phrase (any case), logging what its handlers throw; false when none does.</summary>
        internal static bool Hear(string phrase)
        {
            bool heard = false;
            foreach (PhraseRecognizer recognizer in running.ToList())
            {
                string keyword = recognizer.Match(phrase);
                if (keyword is null) continue;
                heard = true;
                try
                {
                    recognizer.OnPhraseRecognized?.Invoke(new PhraseRecognizedEventArgs(keyword, ConfidenceLevel.High));
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return heard;
        }
    }

    public sealed class KeywordRecognizer : PhraseRecognizer
    {
        private readonly string[] keywords;

        public KeywordRecognizer(string[] keywords, ConfidenceLevel minimumConfidence)
        {
            this.keywords = keywords;
        }

        internal override string Match(string phrase) => keywords.FirstOrDefault(k => string.Equals(k, phrase, StringComparison.OrdinalIgnoreCase));
    }
}

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        /// <summary>The console's input arrives through the stand-in's loop, so there is nothing to process here.</summary>
        public static void Update()
        {
        }
    }
}

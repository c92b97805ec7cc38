// Stand-in for Unity's player loop: Awake, OnEnable, Start, Update, OnDisable, OnDestroy, OnApplicationQuit,
// coroutines and their yield instructions, Invoke, Destroy at the end of the frame, and the printed screen.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal record Invocation(MonoBehaviour target, string method, float at);

        internal static readonly List<GameObject> objects = new();
        internal static readonly List<Coroutine> coroutines = new();
        internal static readonly List<Invocation> invokes = new();
        internal static readonly List<Object> toDestroy = new();
        internal static readonly ConcurrentQueue<Action> mainThread = new();
        internal static readonly Dictionary<string, Action> scenes = new();
        internal static int frame;
        internal static string loadingScene;
        internal static string sceneToLoad;
        internal static AsyncOperation sceneLoad;
        internal static TextWriter screen = Console.Out;

        private static readonly Dictionary<(Type, string), MethodInfo> methods = new();

        internal static void Print(string objectName, string what)
        {
            if (loadingScene is null) screen.WriteLine($"{objectName}: {what}");
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t is not null && found is null; t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            return methods[(type, name)] = found;
        }

        /// <summary>Calls a message method if the object has one; an exception is logged, as Unity does.</summary>
        internal static object Call(object target, string name)
        {
            MethodInfo method = FindMethod(target.GetType(), name);
            if (method is null) return null;
            try
            {
                return method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void ChangeActivation(GameObject go, Action change)
        {
            List<GameObject> subtree = go.Subtree().ToList();
            List<bool> before = subtree.Select(o => o.activeInHierarchy).ToList();
            change();
            if (loadingScene is not null) return;
            for (int i = 0; i < subtree.Count; i++)
            {
                bool after = subtree[i].activeInHierarchy;
                if (after == before[i]) continue;
                foreach (Component component in subtree[i].components.ToList())
                {
                    if (after) Activate(component);
                    else Deactivate(component);
                }
            }
        }

        internal static void Activate(Component component)
        {
            if (component is not Behaviour behaviour || loadingScene is not null || !component.gameObject.activeInHierarchy) return;
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }
            if (behaviour.isEnabled && !behaviour.live && component.gameObject.activeInHierarchy)
            {
                behaviour.live = true;
                Call(behaviour, "OnEnable");
            }
        }

        private static void Deactivate(Component component)
        {
            if (component is not Behaviour behaviour) return;
            if (behaviour.live)
            {
                behaviour.live = false;
                Call(behaviour, "OnDisable");
            }
            if (behaviour is MonoBehaviour mono) StopCoroutines(mono);
            if (behaviour is Animator animator) animator.pending.Clear();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new() { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines.Where(c => c.owner == (object)owner)) c.done = true;
        }

        private static void Advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext())
                {
                    c.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                c.done = true;
                Debug.LogException(e);
                return;
            }
            object wait = c.routine.Current;
            if (wait is IEnumerator nested) wait = StartCoroutine(c.owner, nested);
            c.wait = wait;
            c.since = frame;
            c.until = wait is WaitForSeconds seconds ? Time.time + seconds.seconds : 0;
        }

        private static bool Ready(Coroutine c) => c.wait switch
        {
            WaitForEndOfFrame => false,
            WaitForSeconds => Time.time >= c.until,
            Coroutine other => other.done,
            AsyncOperation operation => operation.isDone,
            CustomYieldInstruction custom => !custom.keepWaiting,
            _ => frame > c.since,
        };

        internal static void Destroy(Object obj)
        {
            if (Object.Alive(obj) && !toDestroy.Contains(obj)) toDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) ChangeActivation(go, () => go.active = false);
                foreach (GameObject o in go.Subtree().ToList())
                {
                    foreach (Component c in o.components.ToList()) DestroyComponent(c);
                    o.destroyed = true;
                    objects.Remove(o);
                }
                go.transform.parentTransform?.children.Remove(go.transform);
            }
            else if (obj is Component component)
            {
                Deactivate(component);
                DestroyComponent(component);
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mono)
            {
                StopCoroutines(mono);
                invokes.RemoveAll(i => i.target == (object)mono);
                if (mono.awoken) Call(mono, "OnDestroy");
            }
            c.destroyed = true;
        }

        internal static void Step(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Input.NextFrame();

            foreach (MonoBehaviour b in Behaviours().Where(b => !b.started).ToList())
            {
                if (!b.live) continue;
                b.started = true;
                if (Call(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
            }
            foreach (MonoBehaviour b in Behaviours().ToList())
            {
                if (b.live && b.started) Call(b, "Update");
            }
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.done && Ready(c)) Advance(c);
            }
            foreach (Invocation due in invokes.Where(i => Time.time >= i.at).ToList())
            {
                invokes.Remove(due);
                if (due.target) Call(due.target, due.method);
            }
            foreach (Animator animator in Object.FindObjectsOfType<Animator>()) animator.Tick();
            while (mainThread.TryDequeue(out Action action)) action();

            // The requested scene is built at the end of the same frame in which it was asked for,
            // and its AsyncOperation is marked done there; Unity's asynchronous load instead runs
            // over later frames.
            if (sceneToLoad is not null) LoadScene();
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.done && c.wait is WaitForEndOfFrame) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
            foreach (Object obj in toDestroy.ToList()) DestroyNow(obj);
            toDestroy.Clear();
            if (ConsoleDevice.lines.TryTake(out string line)) ConsoleDevice.Handle(line);
        }

        private static IEnumerable<MonoBehaviour> Behaviours() =>
            objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components).OfType<MonoBehaviour>();

        private static void LoadScene()
        {
            string name = sceneToLoad;
            sceneToLoad = null;
            SceneManagement.Scene old = new(SceneManagement.SceneManager.activeName);
            foreach (GameObject go in objects.Where(o => o.transform.parent is null && o.sceneName is not null).ToList()) DestroyNow(go);
            BuildScene(name);
            sceneLoad.done = true;
            SceneManagement.SceneManager.RaiseActiveSceneChanged(old, new(name));
        }

        /// <summary>Runs the start's builder for the scene with Awake deferred, then wakes the new objects as Unity does.</summary>
        internal static void BuildScene(string name)
        {
            int first = objects.Count;
            loadingScene = name;
            try
            {
                scenes[name]();
            }
            finally
            {
                loadingScene = null;
            }
            SceneManagement.SceneManager.activeName = name;
            Activate(objects.Skip(first));
        }

        /// <summary>Wakes and enables the components of objects new to the scene, as Unity does.</summary>
        internal static void Activate(IEnumerable<GameObject> newObjects)
        {
            foreach (GameObject go in newObjects.ToList())
            {
                foreach (Component component in go.components.ToList()) Activate(component);
            }
        }

        internal static void Quit()
        {
            foreach (MonoBehaviour b in Behaviours().ToList()) Call(b, "OnApplicationQuit");
        }

        internal static void Reset()
        {
            foreach (GameObject go in objects.Where(o => o.transform.parent is null).ToList()) DestroyNow(go);
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            toDestroy.Clear();
            mainThread.Clear();
            frame = 0;
            sceneToLoad = null;
            Time.time = 0;
            Time.deltaTime = 0;
            Time.timeScale = 1;
            Application.quitting = false;
            AudioListener.volume = 1;
            SceneManagement.SceneManager.activeName = null;
            SceneManagement.SceneManager.Reset();
            scenes.Clear();
            EventSystems.EventSystem.current = null;
            Input.pending = Input.pressed = KeyCode.None;
            Windows.Speech.PhraseRecognizer.running.Clear();
            while (ConsoleDevice.lines.TryTake(out _)) { }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal int since;
        internal float until;
        internal bool done;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// Unlike Unity, where CustomYieldInstruction is an IEnumerator, this one is not, so the loop's
    /// Ready check reads keepWaiting itself.
    /// </summary>
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;

        /// <summary>
        /// Offers only isDone, while Unity's AsyncOperation also has progress, priority,
        /// allowSceneActivation and a completed event.
        /// </summary>
        public virtual bool isDone => done;
    }
}
